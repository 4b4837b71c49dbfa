/*
 * Tests of the XUI scene and page system. A scene shows its default page, goes to pages and
 * dialogs, goes back, removes pages and saves its history when destroyed, so a new scene with the
 * same name restores it. Pages come from a loader registered before each test; it takes 0.05
 * seconds per page and makes a dialog of any name starting with Dialog. Each navigation returns a
 * promise. Wait runs frames until the promise settles and checks that it resolved.
 */
using System.Collections.Generic;
using System.Linq;
using MS.Task;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using XUI;
using Xunit;

namespace Tests
{
    public class XUISceneTests : EngineTest
    {
        /// <summary>The game's loader: a page as its prefab would be, loaded over a few frames.</summary>
        class Loader : UIPageManager.PageLoader
        {
            /// <summary>
            /// Counts calls to Load, so a test can check that a shared pending load ran only once.
            /// </summary>
            public int loads;

            public UIPage Load(string name)
            {
                loads++;
                if (name == "Missing")
                {
                    // For Missing the loader gives no page, so the load of it rejects.
                    return null;
                }
                var go = new GameObject(name);
                go.SetActive(false);
                var page = go.AddComponent<UIPage>();
                // The page type is set while the object is inactive, so the page sees it when it
                // wakes.
                Set(page, "_pageType", name.StartsWith("Dialog") ? PageType.Dialog : PageType.FullScreen);
                go.SetActive(true);
                return page;
            }

            public Promise LoadAsync(string name)
            {
                // Because of the wait, each load lasts over several frames and navigation meets
                // real asynchronous loading.
                return Promise.WaitSeconds(0.05f).Then(_ => Load(name));
            }
        }

        readonly Loader loader = new Loader();

        public XUISceneTests()
        {
            // xUnit builds a new instance for each test, so every test gets the loader registered
            // and starts with no saved scene state.
            UIPageManager.RegisterLoader(loader);
            UISceneStatManager.ClearStateSave();
        }

        static UIScene Scene(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var scene = go.AddComponent<UIScene>();
            scene.defaultUIPage = "Home";
            // With this flag set, a destroyed scene keeps its page history for the next scene of
            // the same name; the first test relies on that.
            scene.saveStateWhenDestroy = true;
            go.SetActive(true);
            return scene;
        }

        static void Wait(Promise promise)
        {
            // The promise must settle within the frames RunUntil runs, and it must resolve, not
            // reject.
            Assert.True(Host.RunUntil(() => promise.state != Promise.State.Pending));
            Assert.Equal(Promise.State.Resolved, promise.state);
        }

        static string Pages(UIScene scene)
        {
            // Lists the pages under the page root in child order: + means visible, - hidden, and *
            // focused.
            return string.Join(" ", Enumerable.Range(0, scene.pageRoot.childCount).Select(i => scene.pageRoot.GetChild(i).GetComponent<UIPage>())
                .Select(p => p.name + (p.visible ? "+" : "-") + (p.focused ? "*" : "")));
        }

        static Promise To(UIScene scene, string page, object userData = null)
        {
            return scene.ToPageAsync(new PageTransactionOptions { toPageName = page, userData = userData });
        }

        [Fact]
        public void ASceneNavigatesPagesAndDialogsAndRestoresItsHistory()
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            var main = Scene("Main", canvas.transform);
            var moments = new List<string>();
            // At each moment of a transition the test records the page and whether the event
            // system is on. The expected list shows input off before a transition and back on
            // after it.
            main.onPageTransition = args => moments.Add(args.moment + " " + args.toPage + " " + eventSystem.enabled);
            Host.Frame();

            // The first navigation also loads the default page Home, so Home's transition comes
            // first. Home ends hidden because Shop is full screen.
            Wait(To(main, "Shop", "coupon"));
            Assert.Equal("Home- Shop+*", Pages(main));
            Assert.Equal(new[] { "Before Home False", "After Home True", "Before Shop False", "After Shop True" }, moments);
            Wait(To(main, "Dialog"));
            // The dialog is placed last, at sibling index 2. Shop stays visible under it but loses
            // focus.
            Assert.Equal("Home- Shop+ Dialog+*", Pages(main));
            Assert.Equal(2, main.pageRoot.Find("Dialog").GetSiblingIndex());
            Wait(main.BackAsync());
            // Going back hides the dialog but keeps it under the root, and focus returns to Shop.
            Assert.Equal("Home- Shop+* Dialog-", Pages(main));
            Wait(To(main, "Dialog2"));
            Wait(To(main, "Dialog"));
            // Removing Dialog2 from under the top dialog hides it, and Dialog keeps the focus.
            Wait(main.RemovePageAsync("Dialog2"));
            Assert.Equal("Home- Shop+ Dialog2- Dialog+*", Pages(main));

            Object.Destroy(main.gameObject);
            Host.Frame();
            var again = Scene("Main", canvas.transform);
            Host.Frame();
            Wait(again.WaitInitializeEnd());
            // The new scene restores only Shop and the dialog on it. Home, lower in the saved
            // history, is not loaded yet.
            Assert.Equal("Shop+ Dialog+*", Pages(again));
            Wait(again.BackUntilAsync("Home"));
            // Going back to Home hides both pages and loads Home, which is placed last with focus.
            Assert.Equal("Shop- Dialog- Home+*", Pages(again));
        }

        [Fact]
        public void GoingToTheDialogOnTopIsIgnored()
        {
            var main = Scene("Main", new GameObject("Canvas").AddComponent<Canvas>().transform);
            Wait(To(main, "Dialog"));

            // Going to the dialog already on top changes nothing, so one Back closes it and shows
            // Home again.
            Wait(To(main, "Dialog"));
            Wait(main.BackAsync());

            Assert.Equal("Home+* Dialog-", Pages(main));
        }

        [Fact]
        public void BackUntilAPageNotInTheStackStopsAtTheBottomAndLetsLaterCallsRun()
        {
            var main = Scene("Main", new GameObject("Canvas").AddComponent<Canvas>().transform);
            Wait(To(main, "Shop"));

            // Nowhere is not in the stack, so the backs stop at the bottom page Home and the
            // promise resolves with a null result. The later navigation still opens Dialog over
            // Home.
            var back = main.BackUntilAsync("Nowhere");
            Wait(back);
            Wait(To(main, "Dialog"));

            Assert.Null(back.result);
            Assert.Equal("Home+ Shop- Dialog+*", Pages(main));
        }

        [Fact]
        public void APageThatDoesNotLoadGivesTouchBackAndLetsLaterCallsRun()
        {
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            var main = Scene("Main", new GameObject("Canvas").AddComponent<Canvas>().transform);

            // Missing fails to load and the promise rejects. The event system is still turned back
            // on, and the next navigation works.
            var missing = To(main, "Missing");
            Assert.True(Host.RunUntil(() => missing.state != Promise.State.Pending));
            Assert.Equal(Promise.State.Rejected, missing.state);
            Assert.True(eventSystem.enabled);
            Wait(To(main, "Shop"));

            Assert.Equal("Home- Shop+*", Pages(main));
        }

        [Fact]
        public void DestroyingARefusedDuplicateSceneKeepsTheRegisteredOne()
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var first = Scene("A", canvas.transform);
            // The second scene named A is refused, and destroying it must not unregister the first
            // one.
            var duplicate = Scene("A", canvas.transform);

            Object.Destroy(duplicate.gameObject);
            Host.Frame();

            Assert.Same(first, UISceneManager.GetScene("A"));
        }

        [Fact]
        public void APageStackKeepsDialogsOnTheirFullScreenPage()
        {
            var stack = new UIScene.PageStack();
            stack.Push("A", PageType.FullScreen);
            // With only one full-screen page on the stack, it cannot pop.
            Assert.False(stack.canPop);
            stack.Push("B", PageType.FullScreen);
            stack.Push("d1", PageType.Dialog);
            stack.Push("d2", PageType.Dialog);

            Assert.Equal("d2", stack.Peek());
            // Pre(i) walks i steps down from the top node: d2, d1, B, then null instead of A. The
            // walk ends at the full-screen page that the dialogs sit on.
            Assert.Equal(new[] { "d2", "d1", "B", null }, Enumerable.Range(0, 4).Select(stack.PeekNode().Pre));
            // Get counts full-screen pages only: 0 is B at the top, 1 is A, and -1 also gives A.
            Assert.Equal(new[] { "B", "A", "A" }, new[] { stack.Get(0), stack.Get(1), stack.Get(-1) });
            Assert.True(stack.Contains("d1"));
            Assert.Equal("d2", stack.Pop());
            Assert.Equal("d1", stack.Pop());
            Assert.Equal("B", stack.Pop());
            Assert.Equal("A", stack.Peek());
            // d1 has already been popped, so removing it gives false. Removing A leaves no
            // full-screen page.
            Assert.False(stack.Remove("d1"));
            Assert.True(stack.Remove("A"));
            Assert.Equal(0, stack.fullScreenPageCount);
        }

        [Fact]
        public void ThePageCacheSharesPendingLoadsKeepsTheFirstPageAndDropsDestroyedOnes()
        {
            // Two loads of the same name made before the first one finishes share one promise and
            // call the loader once.
            var one = UIPageManager.LoadAsync("Cached");
            Assert.Same(one, UIPageManager.LoadAsync("Cached"));
            Wait(one);
            Assert.Equal(1, loader.loads);
            var page = (UIPage)one.result;
            Assert.Same(page, UIPageManager.Get("Cached"));

            // Another page with the same name does not replace the cached page, and removing that
            // other page from the cache leaves the cached one.
            var duplicate = new GameObject("Cached").AddComponent<UIPage>();
            Assert.Same(page, UIPageManager.Get("Cached"));
            UIPageManager.RemoveFromCache(duplicate);
            Assert.Same(page, UIPageManager.Get("Cached"));

            // A destroyed page drops out of the cache, and the next load makes a new page. A page
            // closed with its own Destroy leaves the cache too.
            Object.Destroy(page.gameObject);
            Host.Frame();
            Assert.Null(UIPageManager.Get("Cached"));
            var again = UIPageManager.LoadAsync("Cached");
            Wait(again);
            ((UIPage)again.result).Destroy();
            Assert.Null(UIPageManager.Get("Cached"));
            var missing = UIPageManager.LoadAsync("Missing");
            Host.RunUntil(() => missing.state != Promise.State.Pending);
            // A loader that gives null rejects the load with this message as its result.
            Assert.Equal("panel loaded is null", missing.result);
        }

        [Fact]
        public void ScenesOrderOverlayAboveCameraCanvasesThenByCameraDepthThenBySortingOrder()
        {
            // Puts a scene on a canvas of its own with the given render mode, camera and sorting
            // order.
            UIScene On(string name, RenderMode mode, Camera camera, int order)
            {
                var canvas = new GameObject(name + "Canvas").AddComponent<Canvas>();
                canvas.renderMode = mode;
                canvas.worldCamera = camera;
                canvas.sortingOrder = order;
                return Scene(name, canvas.transform);
            }
            var near = new GameObject("Near").AddComponent<Camera>();
            var far = new GameObject("Far").AddComponent<Camera>();
            near.depth = 1;
            var popup = On("Popup", RenderMode.ScreenSpaceOverlay, null, 30);
            var overlay = On("Overlay", RenderMode.ScreenSpaceOverlay, null, 3);
            var high = On("High", RenderMode.ScreenSpaceCamera, far, 10);
            var low = On("Low", RenderMode.ScreenSpaceCamera, far, 5);
            var front = On("Front", RenderMode.ScreenSpaceCamera, near, 0);

            // Overlay canvases come above camera canvases. Among camera canvases, near, set to
            // depth 1, puts Front above far's canvases. With the same camera, the higher sorting
            // order comes above, so High is above Low.
            Assert.True(UISceneManager.CompareSceneOrder(overlay, front) > 0);
            Assert.True(UISceneManager.CompareSceneOrder(front, high) > 0);
            Assert.True(UISceneManager.CompareSceneOrder(low, high) < 0);
            // activeScenes runs from bottom to top, so Popup, the overlay with order 30, comes
            // last and is top.
            Assert.Equal(new[] { "Low", "High", "Front", "Overlay", "Popup" }, UISceneManager.activeScenes.Select(s => s.name));
            Assert.Same(popup, UISceneManager.top);
        }
    }
}
