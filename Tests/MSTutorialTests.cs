/*
 * Tests the tutorial overlay: a DynamicMask whose raw image shows a render texture filled by a
 * generator camera, with cull sprites placed as holes, and a TutorialPicker that lifts targets out
 * of their place and puts them back. GeneratorPrefab builds the generator prefab with its camera,
 * mask sprite renderer and cull root assigned to private fields. Tests either give that prefab to
 * a mask or instantiate it alone to check how the texture is sized.
 */
using MS.Tutorial;
using MS.UGUIExt;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MSTutorialTests : EngineTest
    {
        static Transform Child(Transform parent, string name)
        {
            var child = new GameObject(name).transform;
            // worldPositionStays is false, so the child keeps its local transform values under the
            // new parent.
            child.SetParent(parent, false);
            return child;
        }

        /// <summary>The generator prefab as a game ships it.</summary>
        static GameObject GeneratorPrefab()
        {
            var prefab = Host.NewPrefab("Generator");
            var camera = prefab.AddComponent<Camera>();
            var mask = Child(prefab.transform, "Mask").gameObject.AddComponent<SpriteRenderer>();
            var generator = prefab.AddComponent<DynamicMaskTextureGenerator>();
            Set(generator, "_camera", camera);
            Set(generator, "_mask", mask);
            Set(generator, "_cullItemsRoot", Child(prefab.transform, "CullItems"));
            return prefab;
        }

        static DynamicMaskTextureGenerator Generator()
        {
            return Object.Instantiate(GeneratorPrefab()).GetComponent<DynamicMaskTextureGenerator>();
        }

        [Fact]
        public void TheViewMasksWithHolesLiftsTargetsAndReportsMaskClicks()
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var play = Child(canvas.transform, "Play");
            var view = Child(canvas.transform, "View").gameObject;
            // The view stays inactive while its private fields are assigned and is activated
            // afterwards, so its components start with the references already set.
            view.SetActive(false);
            var mask = Child(view.transform, "Mask").gameObject.AddComponent<DynamicMask>();
            var button = mask.gameObject.AddComponent<Button>();
            Set(mask, "dynamicMaskGeneratorPrefab", GeneratorPrefab());
            Set(mask, "_layer", 9);
            var tutorial = view.AddComponent<TutorialView>();
            Set(tutorial, "_dynamicMask", mask);
            Set(tutorial, "_touchFilter", view.AddComponent<TouchFilter>());
            Set(tutorial, "_picker", view.AddComponent<TutorialPicker>());
            Set(tutorial, "_intercept", view.AddComponent<TouchIntercept>());
            view.SetActive(true);
            var clicks = 0;
            tutorial.onMaskClick.AddListener(() => clicks++);
            Host.Frame();

            // The sprite is 100 by 50 pixels at 100 pixels per unit, so 1 by 0.5 units; stretching
            // it to 200 by 100 gives a scale of 200 / 1 = 200 and 100 / 0.5 = 200, as checked
            // below.
            var hole = mask.AddCull(Sprite.Create(new Texture2D(100, 50), new Rect(0, 0, 100, 50), Vector2.zero, 100), Vector2.zero, new Vector2(200, 100));
            var generator = Object.FindObjectOfType<DynamicMaskTextureGenerator>();
            var camera = generator.GetComponent<Camera>();
            // Adding the first cull creates the generator under the canvas and sets its camera to
            // see only layer 9, the layer the mask was given.
            Assert.Same(canvas.transform, generator.transform.parent);
            Assert.Equal(1 << 9, camera.cullingMask);
            Assert.Equal(new Vector3(200, 200, 1), hole.transform.localScale);
            var texture = (RenderTexture)mask.rawImage.texture;
            Assert.Equal((480, 854), (texture.width, texture.height));
            Assert.Same(camera.targetTexture, texture);

            // Doubling textureScaler and running a frame rebuilds the texture at twice the width,
            // 2 * 480 = 960.
            generator.textureScaler = 2;
            Host.Frame();
            Assert.Equal(960, ((RenderTexture)mask.rawImage.texture).width);

            // Picking up moves the target under a "Targets" object and puts a "DummyRect" at its
            // old index 0; releasing returns the target to that index under its old parent.
            tutorial.picker.PickUp(play.gameObject, true);
            Assert.Equal("Targets", play.parent.name);
            Assert.Equal("DummyRect", canvas.transform.GetChild(0).name);
            tutorial.picker.ReleaseAll();
            Assert.Equal(0, play.GetSiblingIndex());
            Assert.Same(canvas.transform, play.parent);

            button.onClick.Invoke();
            Assert.Equal(1, clicks);

            // Disabling the mask deactivates the generator, takes the texture off its camera and
            // hides the raw image.
            mask.enabled = false;
            Assert.False(generator.gameObject.activeSelf);
            Assert.Null(camera.targetTexture);
            Assert.False(mask.rawImage.enabled);
        }

        [Fact]
        public void ANegativeTextureScaleClampsToZero()
        {
            var generator = Generator();

            // A negative scaler is clamped to 0 on the next frame, which gives a texture of zero
            // width.
            generator.textureScaler = -1;
            Host.Frame();

            Assert.Equal(0, generator.textureScaler);
            Assert.Equal(0, ((RenderTexture)generator.texture).width);
        }

        [Fact]
        public void ANewResolutionResizesTheTextureAndTheCameraView()
        {
            var generator = Generator();

            // The orthographic size follows half the new height: 800 / 2 = 400.
            generator.resoution = new Vector2Int(600, 800);
            Host.Frame();

            var texture = (RenderTexture)generator.texture;
            Assert.Equal((600, 800), (texture.width, texture.height));
            Assert.Equal(400, generator.GetComponent<Camera>().orthographicSize);
        }

        [Fact]
        public void AMaskUnderNoCanvasWarns()
        {
            var mask = new GameObject("Mask").AddComponent<DynamicMask>();
            Set(mask, "dynamicMaskGeneratorPrefab", GeneratorPrefab());

            // With no canvas above the mask, adding a cull only logs a warning.
            mask.AddCull(new GameObject("Hole"));

            Assert.Contains("Warning: DynamicMask MUST be under a canvas!", logs);
        }

        [Fact]
        public void ThePickerPutsTargetsBackAtThePlaceholderOrAtTheEnd()
        {
            var parent = new GameObject("List").transform;
            var first = Child(parent, "First");
            var second = Child(parent, "Second");
            Child(parent, "Third");
            var picker = new GameObject("Picker").AddComponent<TutorialPicker>();

            // PickUp with true leaves a placeholder, so first goes back to index 0; second is
            // picked up without one and goes to the last index of its parent.
            picker.PickUp(first.gameObject, true);
            picker.PickUp(second.gameObject);
            Assert.True(picker.IsPickUp(second.gameObject));
            picker.ReleaseAll();

            Assert.Equal(0, first.GetSiblingIndex());
            Assert.Equal(parent.childCount - 1, second.GetSiblingIndex());
            Assert.False(picker.IsPickUp(first.gameObject));
        }
    }
}
