// Stand-in for the Unity engine: Canvas, Camera, the renderers, render textures, shaders,
// materials, sprites and layer names. They hold the values that the packages set and read
// (sorting, render mode, camera settings, sizes); nothing is rendered. Not Unity's code.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
    }

    /// <summary>
    /// As in Unity, a nested canvas that does not override sorting takes its sorting layer and order
    /// from the canvas above it, and every nested canvas takes the render mode and camera of its root.
    /// </summary>
    public class Canvas : Behaviour
    {
        [field: SerializeField] public bool overrideSorting { get; set; }
        [SerializeField] int _sortingLayerID;
        [SerializeField] int _sortingOrder;
        [SerializeField] RenderMode _renderMode;
        [SerializeField] Camera _worldCamera;

        Canvas parentCanvas
        {
            get { return transform.parent == null ? null : transform.parent.GetComponentInParent<Canvas>(); }
        }

        public bool isRootCanvas { get { return parentCanvas == null; } }

        public Canvas rootCanvas
        {
            get { return isRootCanvas ? this : parentCanvas.rootCanvas; }
        }

        bool inherits { get { return !isRootCanvas && !overrideSorting; } }

        public int sortingLayerID
        {
            get { return inherits ? parentCanvas.sortingLayerID : _sortingLayerID; }
            set { _sortingLayerID = value; }
        }

        public int sortingOrder
        {
            get { return inherits ? parentCanvas.sortingOrder : _sortingOrder; }
            set { _sortingOrder = value; }
        }

        public RenderMode renderMode
        {
            get { return isRootCanvas ? _renderMode : rootCanvas.renderMode; }
            set { _renderMode = value; }
        }

        public Camera worldCamera
        {
            get { return isRootCanvas ? _worldCamera : rootCanvas.worldCamera; }
            set { _worldCamera = value; }
        }
    }

    /// <summary>Renders nothing: it keeps its settings and its target texture.</summary>
    public class Camera : Behaviour
    {
        [field: SerializeField] public float depth { get; set; }
        [field: SerializeField] public float aspect { get; set; } = 1;
        [field: SerializeField] public int cullingMask { get; set; } = -1;
        [field: SerializeField] public float orthographicSize { get; set; } = 5;
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
    }

    /// <summary>An object with a size; nothing renders into it. Released temporaries of the same size are given out again, as in Unity.</summary>
    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> released = new List<RenderTexture>();

        RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
            name = "TempBuffer " + width + "x" + height;
        }

        public int width { get; }
        public int height { get; }

        public static RenderTexture GetTemporary(int width, int height)
        {
            var texture = released.Find(t => t.width == width && t.height == height);
            released.Remove(texture);
            return texture ?? new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            released.Add(temp);
        }
    }

    /// <summary>The stand-in compiles no shaders: Find gives a shader object by name.</summary>
    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            name = shader.name;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { name = texture.name, rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Renderer : Component
    {
        [field: SerializeField] public int sortingLayerID { get; set; }
        [field: SerializeField] public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Material sharedMaterial { get; set; }
    }

    /// <summary>Layer names: Unity's built-in layers, and the project's user layers (8 to 31) that the host sets.</summary>
    public struct LayerMask
    {
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        static LayerMask()
        {
            SetBuiltInNames();
        }

        internal static void SetBuiltInNames()
        {
            names.Clear();
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        public static int NameToLayer(string layerName)
        {
            foreach (var pair in names)
            {
                if (pair.Value == layerName)
                {
                    return pair.Key;
                }
            }
            return -1;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The packages import this namespace and call nothing in it; the stand-in loads no scenes.</summary>
    public static class SceneManager
    {
    }
}
