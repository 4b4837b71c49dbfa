/*
 * Tests RendererSorterWithCanvas and UISortingLayerManager. One test follows a renderer through
 * canvas changes, override, a move to another canvas and disabling; another re-enables an override
 * sorter. Two more cover registrations being moved or dropped, and a callback that registers again
 * inside its own notification. NewCanvas derives each canvas's sorting layer from its order, and
 * the expected pairs in the asserts are built from that.
 */
using System.Collections.Generic;
using CynoVik;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CynoVikTests : EngineTest
    {
        /// <summary>
        /// Counts notifications, so each test can assert exactly how many times a canvas change
        /// reached it.
        /// </summary>
        class Callback : ICanvasSortingCallback
        {
            public int calls;
            public void OnParentCanvasSortingChanged() { calls++; }
        }

        /// <summary>A listener that registers again when told, as one that looks up its canvas again.</summary>
        class Reregistering : Callback, ICanvasSortingCallback
        {
            public Canvas canvas;
            /// <summary>
            /// The explicit re-implementation makes the manager call this method rather than
            /// Callback's. It counts through the base method, then registers with the same canvas
            /// while that canvas's notice is still being delivered.
            /// </summary>
            void ICanvasSortingCallback.OnParentCanvasSortingChanged()
            {
                OnParentCanvasSortingChanged();
                UISortingLayerManager.Register(canvas, this);
            }
        }

        static Canvas NewCanvas(string name, int order)
        {
            var canvas = new GameObject(name).AddComponent<Canvas>();
            // Integer division: order 50 gives layer 5, order 10 gives layer 1, and orders 1 and 2
            // give layer 0.
            canvas.sortingLayerID = order / 10;
            canvas.sortingOrder = order;
            return canvas;
        }

        [Fact]
        public void ARendererFollowsItsCanvasUnlessItOverridesAndResetsWhenDisabled()
        {
            var canvas = NewCanvas("Canvas", 10);
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(canvas.transform);
            var renderer = sprite.AddComponent<SpriteRenderer>();
            var sorter = sprite.AddComponent<RendererSorterWithCanvas>();
            // The renderer matches the canvas as soon as the sorter is added, with no frame in
            // between: layer 10 / 10 = 1 and order 10.
            Assert.Equal((1, 10), (renderer.sortingLayerID, renderer.sortingOrder));

            canvas.sortingOrder = 20;
            UISortingLayerManager.SetCanvasSortingDirty(canvas);
            Assert.Equal(20, renderer.sortingOrder);

            // The override fields are written while the sorter is live and take effect at the next
            // SetCanvasSortingDirty, which gives order 3 even though the canvas order is 20.
            Set(sorter, "_overrideSorting", true);
            Set(sorter, "_sortingOrder", 3);
            UISortingLayerManager.SetCanvasSortingDirty(canvas);
            Assert.Equal(3, renderer.sortingOrder);
            Set(sorter, "_overrideSorting", false);

            // The move alone, with no dirty call, brings in the new canvas's layer 5 and order 50.
            sprite.transform.SetParent(NewCanvas("Other", 50).transform);
            Assert.Equal((5, 50), (renderer.sortingLayerID, renderer.sortingOrder));

            sorter.enabled = false;
            // Disabling resets both values to 0 rather than keeping the last canvas's values.
            Assert.Equal((0, 0), (renderer.sortingLayerID, renderer.sortingOrder));
        }

        [Fact]
        public void AnOverrideSorterEnabledAgainShowsItsOwnValues()
        {
            var sprite = new GameObject("Sprite");
            // The sprite stays inactive while the override fields are set, so the sorter first
            // applies them when the sprite is activated.
            sprite.SetActive(false);
            sprite.transform.SetParent(NewCanvas("Canvas", 10).transform);
            var renderer = sprite.AddComponent<SpriteRenderer>();
            var sorter = sprite.AddComponent<RendererSorterWithCanvas>();
            Set(sorter, "_overrideSorting", true);
            Set(sorter, "_sortingLayer", 12);
            Set(sorter, "_sortingOrder", -4);
            sprite.SetActive(true);

            // Disabling gives (0, 0); enabling again restores the override values 12 and -4, not
            // the canvas's layer 1 and order 10.
            sorter.enabled = false;
            Assert.Equal((0, 0), (renderer.sortingLayerID, renderer.sortingOrder));
            sorter.enabled = true;
            Assert.Equal((12, -4), (renderer.sortingLayerID, renderer.sortingOrder));
        }

        [Fact]
        public void RegisterMovesACallbackToItsNewCanvasAndUnregisterDropsIt()
        {
            var a = NewCanvas("A", 1);
            var b = NewCanvas("B", 2);
            var one = new Callback();
            var two = new Callback();

            // `one` ends with a single call, not two, so registering it with b removed it from a;
            // `two`, registered only with b, gets b's call.
            UISortingLayerManager.Register(a, one);
            UISortingLayerManager.Register(b, one);
            UISortingLayerManager.Register(b, two);
            UISortingLayerManager.SetCanvasSortingDirty(a);
            UISortingLayerManager.SetCanvasSortingDirty(b);
            Assert.Equal((1, 1), (one.calls, two.calls));

            // After Unregister, only `two` hears b's change, which brings it to 2.
            UISortingLayerManager.Unregister(one);
            UISortingLayerManager.SetCanvasSortingDirty(b);
            Assert.Equal((1, 2), (one.calls, two.calls));

            // UnregisterCanvas drops b's listeners, so the next dirty call on b reaches nobody;
            // `two` is then registered with a and gets a's call, for a total of 3.
            UISortingLayerManager.UnregisterCanvas(b);
            UISortingLayerManager.SetCanvasSortingDirty(b);
            UISortingLayerManager.Register(a, two);
            UISortingLayerManager.SetCanvasSortingDirty(a);
            Assert.Equal((1, 3), (one.calls, two.calls));
        }

        [Fact]
        public void ACallbackThatRegistersAgainWhenToldLetsTheOthersBeTold()
        {
            var canvas = NewCanvas("A", 1);
            var again = new Reregistering { canvas = canvas };
            var other = new Callback();
            UISortingLayerManager.Register(canvas, again);
            UISortingLayerManager.Register(canvas, other);

            // Two dirty calls leave each listener with exactly two calls, so registering again
            // inside the notice neither skips `other` nor repeats any notice.
            UISortingLayerManager.SetCanvasSortingDirty(canvas);
            UISortingLayerManager.SetCanvasSortingDirty(canvas);

            Assert.Equal((2, 2), (again.calls, other.calls));
        }
    }
}
