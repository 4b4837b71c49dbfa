/*
 * Runs XUI page navigation with a PageLoader that builds pages in code. It first tries loading
 * before any loader is registered, then with a loader that returns no page. Next it drives a scene
 * named "Main" through page and dialog transitions, destroys it with saveStateWhenDestroy on, and
 * builds it again. Finally it places scenes on an overlay canvas and two camera canvases to print
 * UISceneManager's order. Every async step goes through Wait, which runs frames until the promise
 * settles, and PrintPages, which lists each page under pageRoot with its visibility and focus.
 */
using System;
using System.Linq;
using MS.Task;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using XUI;

namespace Examples
{
    /// <summary>
    /// `xui`: a UIScene "Main" navigates its pages and dialogs, keeps its history and restores it; then
    /// UISceneManager orders scenes on several canvases.
    /// </summary>
    static class XUIScenes
    {
        /// <summary>The game's page loader: each page is made as its prefab would be, a GameObject with a
        /// UIPage of its PageType and a UIPanelSorter. Loading takes a few frames; unknown names give no page.</summary>
        public class PageLoader : UIPageManager.PageLoader
        {
            /// <summary>
            /// Returns null for "Missing". Other pages are built inactive, so the page type is set
            /// before the page wakes; "Confirm" and "Tip" become dialogs and every other name is
            /// full screen.
            /// </summary>
            public static UIPage Make(string pageName)
            {
                if (pageName == "Missing")
                {
                    return null;
                }
                var go = new GameObject(pageName);
                go.SetActive(false);
                var page = go.AddComponent<UIPage>();
                Program.SetField(page, "_pageType", pageName == "Confirm" || pageName == "Tip" ? PageType.Dialog : PageType.FullScreen);
                go.AddComponent<UIPanelSorter>();
                go.AddComponent<PageReporter>();
                go.SetActive(true);
                return page;
            }

            public Promise LoadAsync(string panelName)
            {
                // LoadAsync builds the page only after a 0.05 second wait, while Load builds it at
                // once.
                return Promise.WaitSeconds(0.05f).Then(_ => Make(panelName));
            }

            public UIPage Load(string panelName)
            {
                return Make(panelName);
            }
        }

        public class PageReporter : MonoBehaviour, IPagePreEnterHandler, IPagePostEnterHandler, IUIFocusHandler
        {
            /// <summary>
            /// The `?? "null"` makes a missing userData print as the word null rather than as an
            /// empty string.
            /// </summary>
            public void OnPagePreEnter(PageTranscationContext ctx) { Console.WriteLine("  {0}: PreEnter, userData {1}", name, ctx.userData ?? "null"); }
            public void OnPagePostEnter(PageTranscationContext ctx) { Console.WriteLine("  {0}: PostEnter, userData {1}", name, ctx.userData ?? "null"); }
            public void OnUIFocusChanged(bool focused) { Console.WriteLine("  {0}: focus {1}", name, focused); }
        }

        public class SceneReporter : MonoBehaviour, ISceneTransactionHandler
        {
            public void OnPageTransaction(SceneTransactionEventArgs args)
            {
                // Each transaction also prints whether the EventSystem that Run creates is enabled
                // at that moment.
                Console.WriteLine("  scene {0}: {1} {2} {3} -> {4}, EventSystem enabled {5}", args.sceneName, args.moment, args.transactionType,
                    args.fromPage ?? "null", args.toPage, UnityEngine.Object.FindObjectOfType<EventSystem>().enabled);
            }
        }

        static UIScene Scene(string name, Transform parent, string defaultPage)
        {
            var go = new GameObject(name);
            // The scene object stays inactive while defaultUIPage and saveStateWhenDestroy are set
            // and SceneReporter is added, so all of it is in place when UIScene wakes.
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var scene = go.AddComponent<UIScene>();
            scene.defaultUIPage = defaultPage;
            scene.saveStateWhenDestroy = true;
            go.AddComponent<SceneReporter>();
            go.SetActive(true);
            return scene;
        }

        static void Wait(Promise promise)
        {
            // Frames run until the promise is no longer Pending; only a rejection is printed, with
            // its result, and a resolved value is ignored.
            Host.RunUntil(() => promise.state != Promise.State.Pending);
            if (promise.state == Promise.State.Rejected)
            {
                Console.WriteLine("  rejected: " + promise.result);
            }
        }

        static void PrintPages(UIScene scene)
        {
            // Each child of pageRoot is read as a UIPage and formatted as name, visibility and
            // focus; for example, a visible, focused Home and a hidden Shop print as "Home visible
            // focused, Shop hidden".
            var pages = Enumerable.Range(0, scene.pageRoot.childCount).Select(i => scene.pageRoot.GetChild(i).GetComponent<UIPage>())
                .Select(p => string.Format("{0}{1}{2}", p.name, p.visible ? " visible" : " hidden", p.focused ? " focused" : ""));
            Console.WriteLine("  => current {0}; pages: {1}", scene.currentPageName, string.Join(", ", pages));
        }

        static void Step(UIScene scene, string title, Func<Promise> action)
        {
            Console.WriteLine("-- " + title);
            Wait(action());
            PrintPages(scene);
        }

        public static void Run()
        {
            Console.WriteLine("== Harmless mistakes");
            // This call comes before RegisterLoader, so any exception it throws is caught and its
            // message printed, and the run goes on.
            try
            {
                UIPageManager.LoadAsync("Home");
            }
            catch (Exception e)
            {
                Console.WriteLine("  LoadAsync before a loader is registered: " + e.Message);
            }
            UIPageManager.RegisterLoader(new PageLoader());
            // Catch prints the error from the loader that returns no page and returns null in its
            // place, so Wait waits on the promise Catch returns.
            Wait(UIPageManager.LoadAsync("Missing").Catch(err => { Console.WriteLine("  a loader that gives no page: " + err); return null; }));

            Console.WriteLine("== Scene Main, default page Home");
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var main = Scene("Main", canvas.transform, "Home");
            Host.Frame();
            // This runs one frame after the scene is made, without waiting for WaitInitializeEnd.
            Step(main, "ToPageAsync Shop with userData, right after Start", () => main.ToPageAsync(new PageTransactionOptions { toPageName = "Shop", userData = "coupon" }));
            Step(main, "ToPageAsync Confirm (a dialog)", () => main.ToPageAsync(new PageTransactionOptions { toPageName = "Confirm" }));
            Step(main, "BackAsync", () => main.BackAsync());
            Step(main, "BackAsync", () => main.BackAsync());
            // This requests the page that is already current, to show what that request does.
            Step(main, "ToPageAsync Home, the current page", () => main.ToPageAsync(new PageTransactionOptions { toPageName = "Home" }));
            // Settings is requested only after the Shop promise resolves, and Step waits on the
            // chained promise.
            Step(main, "ToPageAsync Shop, then Settings", () => main.ToPageAsync(new PageTransactionOptions { toPageName = "Shop" }).Then(_ => main.ToPageAsync(new PageTransactionOptions { toPageName = "Settings" })));
            Step(main, "BackUntilAsync Home", () => main.BackUntilAsync("Home"));
            Step(main, "ToPageAsync Shop, Confirm, Tip", () => main.ToPageAsync(new PageTransactionOptions { toPageName = "Shop" })
                .Then(_ => main.ToPageAsync(new PageTransactionOptions { toPageName = "Confirm" }))
                .Then(_ => main.ToPageAsync(new PageTransactionOptions { toPageName = "Tip" })));
            // Confirm is no longer the top page here, because Tip was opened after it.
            Step(main, "RemovePageAsync Confirm, open under Tip", () => main.RemovePageAsync("Confirm"));
            Step(main, "ToPageAsync Confirm", () => main.ToPageAsync(new PageTransactionOptions { toPageName = "Confirm" }));

            Console.WriteLine("== State: Main is destroyed (saveStateWhenDestroy) and made again");
            // The destroy takes effect at the end of the frame, so a frame runs before the new
            // "Main" is built; WaitInitializeEnd and ten more frames then run before the restored
            // pages are printed.
            UnityEngine.Object.Destroy(main.gameObject);
            Host.Frame();
            var again = Scene("Main", canvas.transform, "Home");
            Host.Frame();
            Wait(again.WaitInitializeEnd());
            Host.RunFrames(10);
            PrintPages(again);
            Step(again, "BackAsync", () => again.BackAsync());

            Console.WriteLine("== UISceneManager: two canvases of one camera and an overlay canvas");
            var camera = new GameObject("Camera").AddComponent<Camera>();
            var overlay = new GameObject("OverlayCanvas").AddComponent<Canvas>();
            Scene("Overlay", overlay.transform, "OverlayHome");
            // Tuple deconstruction gives each camera canvas its name and sortingOrder: "High" at
            // 10 is created before "Low" at 5.
            foreach (var (name, order) in new[] { ("High", 10), ("Low", 5) })
            {
                var c = new GameObject(name + "Canvas").AddComponent<Canvas>();
                c.renderMode = RenderMode.ScreenSpaceCamera;
                c.worldCamera = camera;
                c.sortingOrder = order;
                Scene(name, c.transform, name + "Home");
            }
            // These lines print the order UISceneManager keeps for the three scenes and the scene
            // it reports as top.
            Console.WriteLine("  activeScenes: " + string.Join(", ", UISceneManager.activeScenes.Select(s => s.name)));
            Console.WriteLine("  top: " + UISceneManager.top.name);
        }
    }
}
