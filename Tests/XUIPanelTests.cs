/*
 * Tests of the XUI panel visibility component in its three modes, the notices a panel sends when
 * its visibility in the hierarchy changes, the panel sorter's canvas sorting and a panel's
 * deferred destroy. Each component is built inactive, given its serialized fields and only then
 * activated, so its wake-up code sees the fields set. Hiding a panel reaches its nearest panel
 * descendants. Each check reads what the mode does to the object: its scale, its active flag, or
 * its layer and raycaster.
 */
using System.Collections.Generic;
using CynoVik;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using XUI;
using Xunit;
using Mode = XUI.UIVisiblity.VisibleControlMode;

namespace Tests
{
    public class XUIPanelTests : EngineTest
    {
        public class Reporter : MonoBehaviour, IUIVisibleHandler
        {
            public readonly List<bool> changes = new List<bool>();
            /// <summary>
            /// Records, in order, every change in hierarchy visibility that the panel reports to an
            /// IUIVisibleHandler on its object.
            /// </summary>
            public void OnVisibleChangedInHierarchy(bool visible) { changes.Add(visible); }
        }

        /// <summary>As a scene would hold it: the serialized fields are set before the object wakes.</summary>
        static T Add<T>(string name, Transform parent, params (string, object)[] fields) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var component = go.AddComponent<T>();
            foreach (var (field, value) in fields)
            {
                Set(component, field, value);
            }
            go.SetActive(true);
            return component;
        }

        static UIVisiblity Panel(string name, Transform parent, Mode mode)
        {
            // Every panel starts visible; panels differ only in how hiding is carried out.
            return Add<UIVisiblity>(name, parent, ("_visibleCtrlMode", mode), ("_defaultVisible", true));
        }

        [Fact]
        public void PanelsShowHideSortAndDestroy()
        {
            // Layer 8 gets the name that the Canvas mode uses for hidden panels. A hidden canvas
            // panel is then expected on layer 8, and a shown one on 5, Unity's built-in UI layer.
            Host.SetLayerName(8, "InvisibleUI");
            var root = new GameObject("Canvas").AddComponent<Canvas>();
            root.sortingOrder = 10;
            var scale = Panel("Scale", root.transform, Mode.TransformScale);
            var active = Panel("Active", root.transform, Mode.GameObjectActive);
            var canvas = Panel("Canvas", root.transform, Mode.Canvas);
            // Hiding works differently per mode. Scale mode sets the local scale to zero, active
            // mode turns the object off, and canvas mode moves the object to layer 8 and turns off
            // its GraphicRaycaster.
            scale.visible = active.visible = canvas.visible = false;
            Assert.Equal(Vector3.zero, scale.transform.localScale);
            Assert.False(active.gameObject.activeSelf);
            Assert.Equal(8, canvas.gameObject.layer);
            Assert.False(canvas.GetComponent<GraphicRaycaster>().enabled);
            canvas.visible = true;
            Assert.Equal(5, canvas.gameObject.layer);

            var child = Panel("Child", scale.transform, Mode.TransformScale);
            var reporter = child.gameObject.AddComponent<Reporter>();
            var changes = new List<string>();
            child.onVisibleChangeInHierarchy = v => changes.Add("action " + v);
            // _events is private, so reflection is used to reach it and add Visible and Invisible
            // listeners, as the inspector would.
            var events = (UIVisiblity.UIVisiblityEvents)typeof(UIVisiblity).GetField("_events", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(child);
            events.EnsureEntry(UIVisiblity.EventType.Visible).AddListener(() => changes.Add("Visible"));
            events.EnsureEntry(UIVisiblity.EventType.Invisible).AddListener(() => changes.Add("Invisible"));
            // Child itself is visible, but its parent panel Scale is hidden, so Child is not
            // visible in the hierarchy.
            Assert.False(child.visibleInHierarchy);
            scale.visible = true;
            scale.visible = false;
            Assert.Equal(new[] { true, false }, reporter.changes);
            // Showing and then hiding Scale changes Child's hierarchy visibility twice. Each time
            // the handler component is told, and the action runs before the matching event.
            Assert.Equal(new[] { "action True", "Visible", "action False", "Invisible" }, changes);

            var sorter = new GameObject("Sorted").AddComponent<UIPanelSorter>();
            sorter.transform.SetParent(root.transform, false);
            // Once a frame has run, both the sorter's canvas and the sprite under it get order 12,
            // two above the root canvas's 10.
            sorter.panel.visible = true;
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(sorter.transform, false);
            var renderer = sprite.AddComponent<SpriteRenderer>();
            // RendererSorterWithCanvas gives the sprite renderer the sorting order of the panel's
            // canvas, as the matching 12s show.
            sprite.AddComponent<RendererSorterWithCanvas>();
            Host.Frame();
            Assert.Equal(12, sorter.panel.canvas.sortingOrder);
            Assert.Equal(12, renderer.sortingOrder);

            var panel = sorter.panel;
            // Destroy renames the panel to __ToBeDestroy at once, but the object stays alive until
            // the frame has run.
            panel.Destroy();
            Assert.Equal("__ToBeDestroy", panel.name);
            Assert.True(panel);
            Host.Frame();
            Assert.False(panel);
        }

        [Fact]
        public void VisibilityPassesToChildrenThroughParentsInGameObjectActiveMode()
        {
            var top = Panel("Top", null, Mode.TransformScale);
            var middle = Panel("Middle", top.transform, Mode.GameObjectActive);
            var bottom = Panel("Bottom", middle.transform, Mode.Canvas);
            var reporter = bottom.gameObject.AddComponent<Reporter>();

            // Middle is in GameObjectActive mode, so while Top is hidden the change still has to
            // reach Bottom through Middle.
            top.visible = false;
            Assert.False(bottom.visibleInHierarchy);
            top.visible = true;
            middle.visible = false;
            middle.visible = true;

            // Bottom hears each change once: hidden and shown through Top, then hidden and shown
            // through Middle, even though Middle's object is turned off while hidden.
            Assert.Equal(new[] { false, true, false, true }, reporter.changes);
        }

        [Fact]
        public void ANewModeKeepsThePanelShownOrHidden()
        {
            var shown = Panel("Shown", null, Mode.GameObjectActive);
            var hidden = Panel("Hidden", null, Mode.TransformScale);
            hidden.visible = false;

            // Switching mode keeps each panel's visibility. Shown gets scale one, and Hidden has
            // its object turned off in its new mode.
            shown.visibleControlMode = Mode.TransformScale;
            hidden.visibleControlMode = Mode.GameObjectActive;

            Assert.Equal((Mode.TransformScale, true), (shown.visibleControlMode, shown.visibleInHierarchy));
            Assert.Equal(Vector3.one, shown.transform.localScale);
            Assert.Equal((Mode.GameObjectActive, false), (hidden.visibleControlMode, hidden.gameObject.activeSelf));
        }

        [Fact]
        public void AMovedPanelLinksToItsNearestPanelAncestorOrToNone()
        {
            var root = new GameObject("Canvas").AddComponent<Canvas>().transform;
            var g1 = Panel("G1", root, Mode.TransformScale);
            var g2 = Panel("G2", root, Mode.TransformScale);
            var p = Panel("P", g1.transform, Mode.TransformScale);
            var c = Panel("C", p.transform, Mode.TransformScale);
            // After the move P links to G2 instead of G1, so hiding P still hides C.
            p.transform.SetParent(g2.transform, false);
            p.visible = false;
            Assert.False(c.visibleInHierarchy);

            var q = Panel("Q", root, Mode.TransformScale);
            var d = Panel("D", q.transform, Mode.TransformScale);
            q.visible = false;
            // D moves from the hidden panel Q to the canvas root, which holds no panel. With no
            // panel ancestor, D counts as visible.
            d.transform.SetParent(root, false);
            Assert.True(d.visibleInHierarchy);
        }

        [Fact]
        public void TheSorterLeavesTheCanvasAloneWithNoneAndAppliesItsOwnValuesWithCustom()
        {
            var root = new GameObject("Canvas").AddComponent<Canvas>();
            root.sortingOrder = 10;
            // None adds no Canvas at all. Custom with override puts its own order 7 on its canvas.
            var none = Add<UIPanelSorter>("None", root.transform, ("_sortStrategy", UIPanelSorter.SortOrderStrategy.None));
            var custom = Add<UIPanelSorter>("Custom", root.transform, ("_sortStrategy", UIPanelSorter.SortOrderStrategy.Custom), ("_overrideSorting", true), ("_sortingOrder", 7));
            var inherit = Add<UIPanelSorter>("Inherit", root.transform, ("_sortStrategy", UIPanelSorter.SortOrderStrategy.Custom), ("_sortingOrder", 7));
            none.panel.visible = custom.panel.visible = inherit.panel.visible = true;

            Host.Frame();

            Assert.Null(none.GetComponent<Canvas>());
            Assert.Equal((true, 7), (custom.panel.canvas.overrideSorting, custom.panel.canvas.sortingOrder));
            // Inherit is Custom without override. Its canvas keeps override off and takes the
            // root's 10, so its 7 goes unused.
            Assert.Equal((false, 10), (inherit.panel.canvas.overrideSorting, inherit.panel.canvas.sortingOrder));
        }
    }
}
