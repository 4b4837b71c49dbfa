/*
 * Builds a canvas with a button list and a coin display and attaches a TutorialView whose
 * DynamicMask uses a generator prefab assembled in code. It then exercises mask holes, the
 * generator's texture scale, the picker, a click on the mask and disabling the mask. Hierarchy
 * paths, layers and render texture sizes are printed along the way. Host.Frame advances the scene
 * wherever the printed result depends on work done during a frame.
 */
using System;
using System.Linq;
using MS.Tutorial;
using MS.UGUIExt;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Examples
{
    /// <summary>
    /// `tutorial`: a TutorialView on a canvas masks the screen with holes, lifts elements above the mask
    /// and reports clicks on it.
    /// </summary>
    static class Tutorial
    {
        /// <summary>
        /// Layer index named "Tutorial" in Run and given to the mask as `_layer`; it is printed
        /// next to the camera's cullingMask so the two can be compared.
        /// </summary>
        const int TutorialLayer = 8;

        /// <summary>The generator prefab as a game ships it: a camera that sees the tutorial layer, the
        /// dark mask sprite and a root for the holes.</summary>
        static GameObject GeneratorPrefab()
        {
            // The generator's references are set by field only after every child exists; the mask
            // sprite and the CullItems root both sit under RenderNode.
            var prefab = Host.NewPrefab("DynamicMaskGenerator");
            var camera = prefab.AddComponent<Camera>();
            var renderNode = Child(prefab.transform, "RenderNode");
            var mask = Child(renderNode, "Mask").gameObject.AddComponent<SpriteRenderer>();
            var cullItems = Child(renderNode, "CullItems");
            var generator = prefab.AddComponent<DynamicMaskTextureGenerator>();
            Program.SetField(generator, "_camera", camera);
            Program.SetField(generator, "_cullMaterial", new Material(Shader.Find("Tutorial/Cull")));
            Program.SetField(generator, "_renderNode", renderNode);
            Program.SetField(generator, "_mask", mask);
            Program.SetField(generator, "_cullItemsRoot", cullItems);
            return prefab;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new object's local position, rotation
        /// and scale at their defaults under the parent.
        /// </summary>
        static Transform Child(Transform parent, string name)
        {
            var child = new GameObject(name).transform;
            child.SetParent(parent, false);
            return child;
        }

        /// <summary>
        /// Recurses up to the root and joins names with slashes; for example, PlayButton under List
        /// under Canvas gives "Canvas/List/PlayButton".
        /// </summary>
        static string Path(Transform t)
        {
            return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
        }

        public static void Run()
        {
            Host.SetScreenSize(480, 854);
            Host.SetLayerName(TutorialLayer, "Tutorial");
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var list = Child(canvas.transform, "List");
            list.localPosition = new Vector3(0, 100, 0);
            var play = Child(list, "PlayButton");
            // This tag is what PickUpWithTag("Play") searches for later.
            play.gameObject.tag = "Play";
            Child(list, "ShopButton");
            var coin = Child(canvas.transform, "Coin");
            Child(coin, "CoinIcon");

            var view = Child(canvas.transform, "TutorialView").gameObject;
            // The view stays inactive while its fields are set and is activated afterwards, so
            // Awake on its components runs with every reference already in place.
            view.SetActive(false);
            var mask = Child(view.transform, "Mask").gameObject.AddComponent<DynamicMask>();
            var maskButton = mask.gameObject.AddComponent<Button>();
            Program.SetField(mask, "dynamicMaskGeneratorPrefab", GeneratorPrefab());
            Program.SetField(mask, "_layer", TutorialLayer);
            var tutorial = view.AddComponent<TutorialView>();
            Program.SetField(tutorial, "_dynamicMask", mask);
            Program.SetField(tutorial, "_touchFilter", mask.gameObject.AddComponent<TouchFilter>());
            Program.SetField(tutorial, "_picker", view.AddComponent<TutorialPicker>());
            Program.SetField(tutorial, "_intercept", view.AddComponent<TouchIntercept>());
            view.SetActive(true);
            tutorial.onMaskClick.AddListener(() => Console.WriteLine("  onMaskClick"));
            Host.Frame();

            Console.WriteLine("== mask.AddCull(sprite, position, size)");
            // A 100x50 pixel texture at 100 pixels per unit makes a sprite of 1x0.5 units; AddCull
            // then asks for a 200x100 hole, and the print shows the scale chosen for it.
            var sprite = Sprite.Create(new Texture2D(100, 50) { name = "hole" }, new Rect(0, 0, 100, 50), new Vector2(0.5f, 0.5f), 100);
            var hole = mask.AddCull(sprite, new Vector2(0, 120), new Vector2(200, 100));
            var generator = UnityEngine.Object.FindObjectOfType<DynamicMaskTextureGenerator>();
            var camera = generator.GetComponent<Camera>();
            Console.WriteLine("generator {0}, camera cullingMask {1} (layer {2})", Path(generator.transform), camera.cullingMask, TutorialLayer);
            Console.WriteLine("RawImage texture {0}, camera target {1}", Texture(mask.rawImage.texture), Texture(camera.targetTexture));
            Console.WriteLine("hole {0}: sprite 100x50 px at 100 px/unit, size 200x100 -> scale {1}, layer {2}", Path(hole.transform), hole.transform.localScale, hole.gameObject.layer);
            // This AddCull overload takes Coin itself, so the print reads Coin's path and the
            // layers of Coin and its first child, CoinIcon.
            mask.AddCull(coin.gameObject);
            Console.WriteLine("AddCull(Coin): {0}, layers {1} and {2}", Path(coin), coin.gameObject.layer, coin.GetChild(0).gameObject.layer);
            mask.ClearCulls();
            // A frame runs before the check because Unity destroys objects at the end of a frame;
            // the bool casts use UnityEngine.Object's conversion, which is false once an object is
            // destroyed.
            Host.Frame();
            Console.WriteLine("ClearCulls: hole alive {0}, Coin alive {1}", (bool)hole, (bool)coin);

            Console.WriteLine("== A new texture scale");
            // The RawImage texture is read in the same frame and again after Host.Frame, to show
            // when the new scale reaches the RawImage and the camera target.
            generator.textureScaler = 0.5f;
            Console.WriteLine("textureScaler 0.5, same frame: RawImage texture {0}", Texture(mask.rawImage.texture));
            Host.Frame();
            Console.WriteLine("next frame: RawImage texture {0}, camera target {1}", Texture(mask.rawImage.texture), Texture(camera.targetTexture));

            Console.WriteLine("== The picker");
            var picker = tutorial.picker;
            // The List children are printed right after the pick-up to show whether PlayButton is
            // still among them.
            picker.PickUp(play.gameObject, true);
            Console.WriteLine("PickUp(PlayButton): {0}; List holds {1}", Path(play), string.Join(", ", Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).name)));
            // List is moved after the pick-up, and a frame is run, to show whether PlayButton's
            // world position follows its old parent.
            list.localPosition = new Vector3(0, 300, 0);
            Host.Frame();
            Console.WriteLine("List moved to y 300, next frame: PlayButton at {0}", play.position);
            picker.ReleaseAll();
            // Unlike the earlier listing, this one marks inactive List children.
            Console.WriteLine("ReleaseAll: {0} at index {1}; List holds {2}", Path(play), play.GetSiblingIndex(), string.Join(", ", Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).name + (list.GetChild(i).gameObject.activeSelf ? "" : " (inactive)"))));
            Console.WriteLine("PickUpWithTag(\"Play\") = {0}, now under {1}", picker.PickUpWithTag("Play").name, play.parent.name);
            picker.ReleaseAll();
            // Nothing in this scene is tagged "Boss", so this prints what PickUpWithTag returns
            // when no object matches.
            Console.WriteLine("PickUpWithTag(\"Boss\") = {0}", picker.PickUpWithTag("Boss") == null ? "null" : "found");

            Console.WriteLine("== A click on the mask");
            // Invoking the Button's onClick runs its listeners directly, as a tap would; the
            // onMaskClick listener prints if the view passes the click on.
            maskButton.onClick.Invoke();

            Console.WriteLine("== The mask disabled");
            mask.enabled = false;
            Console.WriteLine("RawImage enabled {0}, generator active {1}, camera enabled {2}, camera target {3}",
                mask.rawImage.enabled, generator.gameObject.activeSelf, camera.enabled, Texture(camera.targetTexture));
        }

        /// <summary>
        /// Formats only a RenderTexture, as width x height, for example 480x854; any other texture,
        /// and null, print "none".
        /// </summary>
        static string Texture(Texture texture)
        {
            return texture is RenderTexture rt ? rt.width + "x" + rt.height : "none";
        }
    }
}
