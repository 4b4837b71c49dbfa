/*
 * Shows UIVisiblity on three panels that differ only in their visible-control mode. A parent and
 * child pair follows, where the child reports hierarchy visibility through an IUIVisibleHandler
 * component, a delegate and its Visible and Invisible events. A UIPanelSorter panel holding a
 * RendererSorterWithCanvas sprite is then printed before and after its first frame. Last, that
 * panel is destroyed and checked in the same frame and after it. The layer named "InvisibleUI" is
 * registered first; the Canvas mode's print reads that panel's layer and GraphicRaycaster.
 */
using System;
using CynoVik;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using XUI;

namespace Examples
{
    /// <summary>
    /// `xui-panels`: UIVisiblity in each of its modes, visibility passed down to a child panel, the
    /// panel sorter, and UIPanel.Destroy.
    /// </summary>
    static class XUIPanels
    {
        /// <summary>The game's component that reacts when its panel is shown or hidden.</summary>
        public class VisibleReporter : MonoBehaviour, IUIVisibleHandler
        {
            /// <summary>
            /// Prints the GameObject's name, so the output shows which panel's handler ran.
            /// </summary>
            public void OnVisibleChangedInHierarchy(bool visible)
            {
                Console.WriteLine("  {0}: IUIVisibleHandler {1}", name, visible);
            }
        }

        /// <summary>As a scene would hold it: the serialized fields are set before the object wakes.</summary>
        static T Panel<T>(string name, Transform parent, UIVisiblity.VisibleControlMode mode, bool defaultVisible) where T : UIVisiblity
        {
            var go = new GameObject(name);
            // The object is inactive when T is added, so Awake waits until both fields are set and
            // the object is activated again.
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var panel = go.AddComponent<T>();
            Program.SetField(panel, "_visibleCtrlMode", mode);
            Program.SetField(panel, "_defaultVisible", defaultVisible);
            go.SetActive(true);
            return panel;
        }

        public static void Run()
        {
            Host.SetLayerName(8, "InvisibleUI");
            var root = new GameObject("Canvas").AddComponent<Canvas>();
            root.sortingOrder = 10;

            Console.WriteLine("== The three modes");
            var scale = Panel<UIVisiblity>("ScalePanel", root.transform, UIVisiblity.VisibleControlMode.TransformScale, true);
            var active = Panel<UIVisiblity>("ActivePanel", root.transform, UIVisiblity.VisibleControlMode.GameObjectActive, true);
            var canvas = Panel<UIVisiblity>("CanvasPanel", root.transform, UIVisiblity.VisibleControlMode.Canvas, true);
            foreach (var visible in new[] { false, true })
            {
                // The chained assignment gives all three panels the same value in each pass: first
                // false, then true.
                scale.visible = active.visible = canvas.visible = visible;
                // For each mode, the print reads the value that the mode's name points to: scale
                // for TransformScale, activeSelf for GameObjectActive, and layer and raycaster for
                // Canvas.
                Console.WriteLine("visible = {0}: TransformScale scale {1}; GameObjectActive activeSelf {2}; Canvas layer {3}, raycaster {4}",
                    visible, scale.transform.localScale, active.gameObject.activeSelf, canvas.gameObject.layer, canvas.GetComponent<GraphicRaycaster>().enabled);
            }

            Console.WriteLine("== A child panel under a parent that hides");
            var parent = Panel<UIVisiblity>("Parent", root.transform, UIVisiblity.VisibleControlMode.TransformScale, true);
            var child = Panel<UIVisiblity>("Child", parent.transform, UIVisiblity.VisibleControlMode.TransformScale, true);
            child.gameObject.AddComponent<VisibleReporter>();
            child.onVisibleChangeInHierarchy = visible => Console.WriteLine("  Child: onVisibleChangeInHierarchy {0}", visible);
            // `_events` is not public, so it is read through reflection and cast to
            // UIVisiblityEvents before listeners are added to its Visible and Invisible entries.
            var events = (UIVisiblity.UIVisiblityEvents)typeof(UIVisiblity).GetField("_events", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(child);
            events.EnsureEntry(UIVisiblity.EventType.Visible).AddListener(() => Console.WriteLine("  Child: Visible event"));
            events.EnsureEntry(UIVisiblity.EventType.Invisible).AddListener(() => Console.WriteLine("  Child: Invisible event"));
            foreach (var visible in new[] { false, true })
            {
                Console.WriteLine("Parent.visible = " + visible);
                parent.visible = visible;
                // Only the parent's visible is set, so the child's own visible and its
                // visibleInHierarchy are printed side by side.
                Console.WriteLine("  Child: visible {0}, visibleInHierarchy {1}", child.visible, child.visibleInHierarchy);
            }

            Console.WriteLine("== UIPanelSorter, Auto");
            // The sorter is created at the scene root and then placed under the Canvas with
            // worldPositionStays false; its panel is used before any frame has run.
            var sorter = new GameObject("SortedPanel").AddComponent<UIPanelSorter>();
            sorter.transform.SetParent(root.transform, false);
            sorter.panel.visible = true;
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(sorter.transform, false);
            var renderer = sprite.AddComponent<SpriteRenderer>();
            sprite.AddComponent<RendererSorterWithCanvas>();
            // This is printed before Host.Frame, because Unity calls Start only when a frame runs;
            // the next print shows the root canvas, the panel canvas and the renderer after Start.
            Console.WriteLine("before Start: panel canvas order {0}, renderer order {1}", sorter.panel.canvas.sortingOrder, renderer.sortingOrder);
            Host.Frame();
            Console.WriteLine("after Start: root canvas order {0}, panel canvas override {1}, order {2}; renderer order {3}",
                root.sortingOrder, sorter.panel.canvas.overrideSorting, sorter.panel.canvas.sortingOrder, renderer.sortingOrder);

            Console.WriteLine("== UIPanel.Destroy");
            var panel = sorter.panel;
            // The panel is read right after Destroy and again after Host.Frame, because Unity
            // removes destroyed objects at the end of a frame; the bool cast is false once the
            // object is gone.
            panel.Destroy();
            Console.WriteLine("after Destroy: name {0}, aboutToDestroy {1}, alive {2}", panel.name, panel.aboutToDestroy, (bool)panel);
            Host.Frame();
            Console.WriteLine("end of the frame: alive {0}", (bool)panel);
        }
    }
}
