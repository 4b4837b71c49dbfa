/*
 * Hosts a stack of UI pages under one child transform, loads them through UIPageManager, and
 * shows, hides and focuses them while raising before and after transition events to instance,
 * static and dispatched listeners. Each public navigation call (ToPageAsync, BackAsync,
 * BackUntilAsync, RemovePageAsync) is chained onto one running promise, so the calls run one at a
 * time. Each call first waits for a one-time initialization. That initialization either restores a
 * stack saved by UISceneStatManager under the scene's name or opens the default page. PageStack
 * holds the full-screen pages, each with its own stack of dialogs, and so decides which pages are
 * visible and focused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Text;
using MS.Task;

using ILogger = MS.ULog.ULogSystem.Logger;

namespace XUI
{
    /// <summary>
    /// Request for a ToPageAsync call: the page to open, plus an arbitrary payload that reaches the
    /// page's pre-enter and post-enter handlers.
    /// </summary>
    public class PageTransactionOptions
    {
        public string toPageName;
        /// <summary>
        /// Copied into a fresh PageTranscationContext for each handler call during the transition.
        /// </summary>
        public object userData;
    }

    public class UIScene : MonoBehaviour
    {
        /// <summary>
        /// Page opened at initialization when no saved stack exists for this scene's name.
        /// </summary>
        public string defaultUIPage = "";

        /// <summary>
        /// When true, the current EventSystem is switched off at a Before event and switched back
        /// on at the next After event, so input cannot reach pages mid-transition.
        /// </summary>
        public bool disableTouchInTrans = true;

        /// <summary>
        /// Adapter handed to EventDispatcher.Execute: it casts the untyped parameter back to
        /// SceneTransactionEventArgs for each ISceneTransactionHandler found on the scene's game
        /// object.
        /// </summary>
        private readonly static EventDispatcher.ExecuteFunction<ISceneTransactionHandler> sceneTransactionHandler = (handler, param) => { handler.OnPageTransaction((SceneTransactionEventArgs)param); };

        /// <summary>
        /// Static, so one subscriber hears transitions from every scene; compare with the
        /// per-instance onPageTransition.
        /// </summary>
        public static UnityAction<SceneTransactionEventArgs> onScenePageTransition;
        public static UnityAction<UIScene> onScenePagesRecover;

        public UnityAction<SceneTransactionEventArgs> onPageTransition;
        /// <summary>
        /// Remembers which EventSystem the Before event disabled, because EventSystem.current may
        /// differ by the time After arrives.
        /// </summary>
        private EventSystem _lastDisableEventSystem;
        /// <summary>
        /// Created once on first use and then returned on every later call; it doubles as the
        /// marker that initialization has started.
        /// </summary>
        private Promise _initializePromise;

        /// <summary>
        /// Listeners run in a fixed order: touch handling first, then the instance callback, then
        /// the static callback, then components on this game object via EventDispatcher. The same
        /// args object is returned unchanged.
        /// </summary>
        private SceneTransactionEventArgs _InvokePageTransitionEvent(SceneTransactionEventArgs args)
        {
            if (args.moment == PageTransactionMoment.Before)
            {
                if (disableTouchInTrans)
                {
                    if (EventSystem.current)
                    {
                        _lastDisableEventSystem = EventSystem.current;
                        _lastDisableEventSystem.enabled = false;
                    }
                    else
                        logger.Warn("Do not find EventSystem at scene:" + name);
                }
            }
            else if (args.moment == PageTransactionMoment.After)
            {
                if (disableTouchInTrans)
                {
                    // Re-enables only the instance stored by the last Before; an After with no
                    // earlier Before finds nothing stored and only logs.
                    if (_lastDisableEventSystem)
                        _lastDisableEventSystem.enabled = true;
                    else 
                        logger.Warn("Do not find EventSystem at scene:" + name);
                }
            }

            if (onPageTransition != null)
                onPageTransition(args);
            if (onScenePageTransition != null)
                onScenePageTransition(args);

            EventDispatcher.Execute<ISceneTransactionHandler>(gameObject, args, sceneTransactionHandler);
            return args;
        }

        [SerializeField]
        private Transform _pagesRoot;

        /// <summary>
        /// When set, destroying the scene stores its page stack under the scene's name, and the
        /// next scene of that name restores it during initialization.
        /// </summary>
        public bool saveStateWhenDestroy=false;

        void Awake()
        {
            // Registered by name in Awake, so a second scene with the same name is refused by
            // UISceneManager.
            UISceneManager.RegisterScene(this);
        }

        void Start()
        {
            _InitializeIfNot();
        }

        void OnDestroy()
        {
            UISceneManager.UnregisterScene(this);
            if (saveStateWhenDestroy)
                _SaveSceneState();
        }

        void OnEnable()
        {
            // Inserts this scene into UISceneManager's active list at a position ordered by canvas
            // draw order.
            UISceneManager.Enable(this);
        }

        void OnDisable()
        {
            UISceneManager.Disable(this);
        }

        void OnValidate()
        {

            // Runs in the editor on inspector changes, so the page root exists before play mode.
            _EnsurePageRoot();
        }

        /// <summary>
        /// Does nothing once the field is set. Otherwise it adopts a direct child named "PagesRoot"
        /// or creates one, and in both cases resets its local position to zero.
        /// </summary>
        private void _EnsurePageRoot()
        {
            if (!_pagesRoot)
            {
                _pagesRoot = transform.Find("PagesRoot");
                if (!_pagesRoot)
                {
                    _pagesRoot = new GameObject("PagesRoot").transform;
                    _pagesRoot.transform.SetParent(transform, false);
                }
                _pagesRoot.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// All pages live as direct children of this transform, and GetPage looks them up here by
        /// name.
        /// </summary>
        public Transform pageRoot
        {
            get
            {
                _EnsurePageRoot();
                return _pagesRoot;
            }
        }

        /// <summary>
        /// Nearest ancestor carrying a UIScene. The search starts at the parent, so this scene
        /// itself is never returned; the result is null at top level.
        /// </summary>
        public UIScene parentScene
        {
            get
            {
                var parent = transform.parent;
                while (parent != null)
                {
                    var scene = parent.GetComponent<UIScene>();
                    if (scene != null)
                        return scene;
                    parent = parent.parent;
                }
                return null;
            }
        }
        /// <summary>
        /// Outermost ancestor carrying a UIScene. The loop keeps overwriting the match while it
        /// climbs, so the last one found wins; with no ancestor scene it returns this scene.
        /// </summary>
        public UIScene rootScene
        {
            get
            {
                var parent = transform.parent;
                var scene = this;
                while (parent != null)
                {
                    var parentScene = parent.GetComponent<UIScene>();
                    if (parentScene != null)
                    {
                        scene = parentScene;
                    }
                    parent = parent.parent;
                }
                return scene;
            }
        }

        /// <summary>
        /// Pages are registered synchronously before the promise chain starts. The chain then tries
        /// a restore, and that restore resolves true or false to choose whether the default page
        /// must be opened.
        /// </summary>
        Promise _InitializeIfNot()
        {
            if (_initializePromise != null)
                return _initializePromise;

            // Registers every page already placed under the page root with UIPageManager's cache,
            // so loading them later finds these instances.
            _BuildPages();

            _initializePromise = Promise.Resolve(null)
                .Then(res =>
                {
                    return _RestoreToStateAsync();
                })
            .Then(res =>
            {
                //如果没有需要恢复的stack则以调到默认页面来初始化
                if (!(bool)res)
                {
                    // The default page is opened directly, not through runningPromise, and
                    // initialization waits for it, so a navigation queued meanwhile comes after it.
                    return _InternalToPageAsync(new PageTransactionOptions()
                    {
                        toPageName = defaultUIPage,
                    });
                }

                return null;
            });
            return _initializePromise;
        }

        public Promise WaitInitializeEnd()
        {
            return _InitializeIfNot();
        }

        /// <summary>
        /// True once initialization has settled, whether it resolved or rejected.
        /// </summary>
        public bool IsInitialized
        {
            get { return _initializePromise != null && _initializePromise.state != Promise.State.Pending; }
        }

        void _BuildPages()
        {
            for (int i = 0; i < pageRoot.childCount; i++)
            {
                var page = pageRoot.GetChild(i).GetComponent<UIPage>();
                if (page != null)
                {
                    UIPageManager.AddToCache(page);
                }
            }
        }

        /// <summary>
        /// Searches every full-screen page and every dialog at all levels, not just the top.
        /// </summary>
        public bool IsPageInStack(string pageID)
        {
            return _pageStack.Contains(pageID);
        }

        private Canvas _canvas;
        /// <summary>
        /// Climbs from this transform itself upward and caches the first Canvas found. A destroyed
        /// cached canvas tests false, so the search then runs again.
        /// </summary>
        public Canvas canvas
        {
            get
            {
                if (_canvas)
                    return _canvas;

                var parent = transform;
                do
                {
                    var canvas = parent.GetComponent<Canvas>();
                    if (canvas)
                    {
                        _canvas = canvas;
                        return canvas;
                    }
                    parent = parent.parent;
                } while (parent);
                logger.Error("UIScene must be under a canvas");
                return null;
            }
        }

        /// <summary>
        /// A list of full-screen nodes, with the last one on top; each node keeps its own dialog
        /// stack. Example: pushing A (full), B (dialog), C (full), D (dialog) gives [A:{B}],
        /// [C:{D}]. Peek then gives D, Pop gives D, and the next Pop removes node C and returns
        /// "C".
        /// </summary>
        public class PageStack
        {
            private List<PageNode> _fullPages = new List<PageNode>();

            /// <summary>
            /// Any type other than FullScreen goes onto the top node's dialogs, so a full-screen
            /// page must be pushed first.
            /// </summary>
            public void Push(string pageName, PageType pageType)
            {
                if (pageType == PageType.FullScreen)
                {
                    _fullPages.Add(new PageNode() { name = pageName });
                }
                else
                {
                    _fullPages[_fullPages.Count - 1].Push(pageName);
                }
            }

            public bool Contains(string pageName)
            {
                foreach (var page in _fullPages)
                {
                    if (page.Contains(pageName))
                        return true;
                }
                return false;
            }

            public int fullScreenPageCount { get { return _fullPages.Count; } }
            /// <summary>
            /// The bottom full-screen page is never popped through back. With one node and no
            /// dialogs, nothing can be popped.
            /// </summary>
            public bool canPop { get { return fullScreenPageCount > 1 || PeekNode().dialogCount > 0; } }

            /// <summary>
            /// Matches full-screen node names only, removing the first match along with its
            /// dialogs; dialog names are not searched.
            /// </summary>
            public bool Remove(string pageName)
            {
                var index = 0;
                foreach (var page in _fullPages)
                {
                    if (page.name == pageName)
                    {
                        _fullPages.RemoveAt(index);
                        return true;
                    }
                    index++;
                }
                return false;
            }

            /// <summary>
            /// Index 0 is the top full-screen page, and higher indexes go down the stack. A
            /// negative index counts from the bottom: with 3 nodes, Get(-1) becomes Get(2), which
            /// is the bottom page.
            /// </summary>
            public string Get(int stackIndex)
            {

                if (stackIndex < 0)
                    stackIndex += _fullPages.Count;

                return _fullPages[_fullPages.Count - 1 - stackIndex].name;
            }

            public string Peek()
            {
                return PeekNode().Peek();
            }
            public PageNode PeekNode()
            {
                return _fullPages[_fullPages.Count - 1];
            }
            /// <summary>
            /// Pops the top dialog if there is one; otherwise removes the whole top node and
            /// returns its full-screen name.
            /// </summary>
            public string Pop()
            {
                var node = PeekNode();
                if (node.dialogCount > 0)
                    return node.Pop();
                else
                    return PopNode().name;
            }

            public PageNode PopNode()
            {
                var node = PeekNode();
                _fullPages.RemoveAt(_fullPages.Count - 1);
                return node;
            }

            /// <summary>
            /// One full-screen page and the dialogs opened over it, with the last dialog on top.
            /// </summary>
            public class PageNode
            {
                private List<string> _dialogs = new List<string>();
                public string name { get; set; }

                public void Push(string dialogName)
                {
                    _dialogs.Add(dialogName);
                }

                public int dialogCount { get { return _dialogs.Count; } }

                public bool Contains(string viewName)
                {
                    return name == viewName || _dialogs.Contains(viewName);
                }

                public bool Remove(string dialogName)
                {
                    return _dialogs.Remove(dialogName);
                }

                /// <summary>
                /// Counts down from the top dialog: with dialogs [X, Y], Pre(0) is Y, Pre(1) is X,
                /// Pre(2) is the full-screen name, and Pre(3) is null.
                /// </summary>
                public string Pre(int index)
                {
                    var dialogIndex = dialogCount - 1 - index;
                    if (dialogIndex >= 0 && dialogIndex < dialogCount)
                        return _dialogs[dialogIndex];
                    else if (dialogIndex == -1)
                        return name;
                    else
                        return null;
                }

                public string Peek()
                {
                    if (dialogCount == 0)
                        return name;
                    else
                        return _dialogs[dialogCount - 1];
                }

                /// <summary>
                /// Expects at least one dialog; callers check dialogCount first.
                /// </summary>
                public string Pop()
                {
                    string top = _dialogs[dialogCount - 1];
                    _dialogs.RemoveAt(dialogCount - 1);
                    return top;
                }

                public string GetDialog(int index)
                {
                    return _dialogs[index];
                }
            }
        }

        /// <summary>
        /// Runs queued actions one at a time in order. An action queued while another runs is
        /// picked up by the recursive Execute after the current one finishes. An exception is
        /// logged and the queue moves on.
        /// </summary>
        public class SyncExecuteQueue
        {
            private bool _executing;
            List<Action> _actions = new List<Action>();

            public void Queue(Action action)
            {
                _actions.Add(action);
                //如果正在执行，那么等到执行结束时自行执行添加进去的操作
                if (!_executing)
                    Execute();
            }

            public bool executing { get { return _executing; } }
            public void Execute()
            {
                if (_actions.Count == 0)
                    return;
                var action = _actions[0];

                _executing = true;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                _executing = false;

                // The head is removed only after it has run, so while executing, the first entry
                // is the running action.
                _actions.RemoveAt(0);
                Execute();
            }
        }

        private PageStack _pageStack = new PageStack();

        private static MS.ULog.ULogSystem.Logger _logger;
        /// <summary>
        /// Fetched from ULogSystem on first use and then kept for all scenes.
        /// </summary>
        private static MS.ULog.ULogSystem.Logger logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = MS.ULog.ULogSystem.GetLogger(typeof(UIScene));
                }
                return _logger;
            }
        }

        /// <summary>
        /// Replaces the whole stack but shows only the top node; lower nodes stay in the stack
        /// hidden until back reaches them.
        /// </summary>
        Promise _RestoreToStateAsync(PageStack stack)
        {
            _pageStack = stack;
            var currentPageNode = stack.PeekNode();
            return _ShowPages(currentPageNode);
        }

        Promise _RestoreToStateAsync()
        {
            logger.LogFormat("RestoreToStateAsync,sceneName = {0}", name);
            // 取出保存的状态，如果有会自动恢复
            var stack = UISceneStatManager.RemoveStackSaved(name);
            // No saved stack resolves false, which makes initialization open defaultUIPage.
            if (stack == null)
            {
                return Promise.Resolve(false);
            }
            else
            {
                return _RestoreToStateAsync(stack).Then(res => true);
            }
        }

        /// <summary>
        /// Overwrites any stack already saved under this scene's name.
        /// </summary>
        void _SaveSceneState()
        {
            UISceneStatManager.ReplaceStateSave(name, _pageStack);
        }

        /// <summary>
        /// Queued like other navigation. If the name is on top of the current node, the call steps
        /// back. Otherwise, only the current node's dialogs are searched; a dialog found there is
        /// dropped from the stack and hidden without changing focus.
        /// </summary>
        public Promise RemovePageAsync(string pageName)
        {
            logger.LogFormat("Call RemovePageAsync {0}", pageName);
            // The second handler makes a failed earlier call still lead on to this one.
            runningPromise = runningPromise.Then(_ =>
                {
                    return _InitializeIfNot();
                }, _ => _InitializeIfNot())
                .Then(_ =>
               {
                   var current = this._currentPageNode;
                   logger.LogFormat("Internal Remove Page {0},current pageName = {1}", pageName, current.Peek());
                   if (current.Peek()==pageName)
                   {
                       return _InternalBackAsync();
                   }
                   else
                   {
                       if (current.Remove(pageName))
                       {
                           var page = GetPage(pageName);
                           if (page)
                           {
                               page.visible = false;
                           }
                       }
                       else
                       {
                           logger.LogFormat("No page {0} found to remove. ignore",pageName);
                       }
                   }
                   return null;
               });
            return this.runningPromise;
        }

        /// <summary>
        /// Transform.Find with a plain name matches direct children of the page root only. It
        /// returns null when no child has that name or the child has no UIPage.
        /// </summary>
        public UIPage GetPage(string pageName)
        {
            var child = this.pageRoot.Find(pageName);
            if (child == null)
                return null;
            return child.GetComponent<UIPage>();
        }

        UIPage _EnsurePage(string pageName)
        {
            var page = UIPageManager.Load(pageName);
            _AttachToCurrent(page);
            return page;
        }

        /// <summary>
        /// Resolves with the loaded page, reparented under this scene if it belonged elsewhere.
        /// </summary>
        Promise _EnsurePageAsync(string pageName)
        {
            return UIPageManager.LoadAsync(pageName).Then(res =>
            {
                var pageRes = res as UIPage;
                if (pageRes)
                    _AttachToCurrent(pageRes);
                return pageRes;
            });
        }

        public bool IsPageVisible(string pageName)
        {
            var page = GetPage(pageName);
            return page && page.visible;
        }

        /// <summary>
        /// Unfocuses and hides every dialog of the node and then its full-screen page; a null node,
        /// as on the first navigation, is skipped.
        /// </summary>
        void _HidePages(PageStack.PageNode pageNode)
        {
            if (pageNode == null)
                return;

            for (int i = 0; i < pageNode.dialogCount; i++)
            {
                var dialogPageName = pageNode.GetDialog(i);

                var dialogPageInfo = GetPage(dialogPageName);
                if (dialogPageInfo)
                {
                    dialogPageInfo.focused = false;
                    dialogPageInfo.visible = false;
                }
            }

            var pageInfo = GetPage(pageNode.name);
            if (pageInfo)
            {
                pageInfo.focused = false;
                pageInfo.visible = false;
            }
        }

        /// <summary>
        /// Handler exceptions are logged rather than thrown, so one failing handler does not stop
        /// the transition.
        /// </summary>
        void CallOnPagePreEnter(IPagePreEnterHandler handler, object param)
        {
            try
            {
                handler.OnPagePreEnter((PageTranscationContext) param);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void CallOnPagePostEnter(IPagePostEnterHandler handler, object param)
        {
            try
            {
                handler.OnPagePostEnter((PageTranscationContext)param);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Order of steps: the Before event, loading the page, pushing it, hiding or unfocusing
        /// what was there, pre-enter handlers, making the page visible and focused, post-enter
        /// handlers, and finally the After event. Pre-enter handlers therefore see the page before
        /// it is visible.
        /// </summary>
        private Promise _InternalToPageAsync(PageTransactionOptions options)
        {
            var toPageName = options.toPageName;
            var fromPageNode = _currentPageNode;
            // Compared with the current full-screen page's name and with the dialog on top.
            if (fromPageNode != null && (toPageName == fromPageNode.name || toPageName == fromPageNode.Peek()))
            {
                logger.WarnFormat("To same panel {0},ignore.",toPageName);
                return Promise.Resolve(GetPage(toPageName));
            }

            var fromPageName = fromPageNode == null ? null : fromPageNode.name;
            logger.LogFormat("Invoke ToPanel : {0} ==> {1}", fromPageName, toPageName);

            // Raised before loading starts, so touch is already off while the page loads.
            var beginArgs = new SceneTransactionEventArgs(PageTransactionType.To
                , PageTransactionMoment.Before, name, toPageName, fromPageName, options);
            _InvokePageTransitionEvent(beginArgs);

            return _EnsurePageAsync(toPageName).Then(res =>
            {
                var pageRes = res as UIPage;

                // The page type comes from the loaded page; a load that gives no UIPage rejects
                // and is answered by the error handler below.
                _pageStack.Push(toPageName, pageRes.pageType);

                // A full-screen page hides the whole previous node, dialogs included. A dialog
                // leaves everything visible and only takes focus from the page that was on top.
                if (pageRes.pageType== PageType.FullScreen)
                    _HidePages(fromPageNode);
                else
                {
                    //打开Dialog的情况，找找前面的页面处于focus的隐藏掉
                    var prePage = fromPageNode.Pre(1);
                    // The new dialog is already pushed onto this same node, so Pre(0) is the new
                    // dialog and Pre(1) is the previous top. Example: node A with dialog B,
                    // opening C gives dialogs [B, C], and B loses focus.
                    if (prePage != null)
                    {
                        var pre = GetPage(prePage);
                        if (pre != null)
                        {
                            pre.focused = false;
                        }
                    }
                }
                    
                EventDispatcher.Execute<IPagePreEnterHandler>(pageRes.gameObject,new PageTranscationContext() {userData = options.userData }, CallOnPagePreEnter);
                pageRes.visible = true;
                pageRes.focused = true;
                // Moving the dialog to the last sibling makes it draw above the other pages under
                // the page root.
                if(pageRes.pageType == PageType.Dialog)
                {
                    pageRes.transform.SetAsLastSibling();
                }
                EventDispatcher.Execute<IPagePostEnterHandler>(pageRes.gameObject, new PageTranscationContext() { userData = options.userData }, CallOnPagePostEnter);
                var endArgs = new SceneTransactionEventArgs(
                       PageTransactionType.To
                       , PageTransactionMoment.After
                       , name
                       , toPageName, fromPageName, options);
                _InvokePageTransitionEvent(endArgs);
                return pageRes;
            }, err =>
            {
                // A load that gives no page still raises After, so touch input comes back.
                _InvokePageTransitionEvent(new SceneTransactionEventArgs(PageTransactionType.To
                    , PageTransactionMoment.After, name, toPageName, fromPageName, options));
                return Promise.Reject(err);
            });
        }

        private Promise _runningPromise;
        /// <summary>
        /// Tail of the queue of navigation calls; each public call chains onto it and replaces it,
        /// so calls run one after another. Each starts whether the call before it resolved or
        /// failed.
        /// </summary>
        private Promise runningPromise
        {
            get
            {
                if (_runningPromise == null)
                    _runningPromise = Promise.Resolve(null);
                return _runningPromise;
            }
            set { _runningPromise = value; }
        }

        /// <summary>
        /// Read from the tail of the queue, so it covers every navigation queued so far, not only
        /// the running one.
        /// </summary>
        public bool inPageTransaction
        {
            get
            {
                return runningPromise.keepWaiting;
            }
        }

        /// <summary>
        /// Returns the new tail, which resolves with the opened page, or with the existing page
        /// when the target is already shown.
        /// </summary>
        public Promise ToPageAsync(PageTransactionOptions options)
        {

            logger.LogFormat("ToPanelAsync => {0} ", options.toPageName);

            runningPromise = runningPromise.Then(_ =>
             {
                 return _InitializeIfNot();
             }, _ => _InitializeIfNot())
             .Then(_ => 
             {
                 return _InternalToPageAsync(options);
             });
            return runningPromise;
        }

        /// <summary>
        /// Logs an error when the stack names a page that has no child under the page root.
        /// </summary>
        public UIPage currentPage
        {
            get
            {
                if (currentPageName == null)
                    return null;

                var page = GetPage(currentPageName);
                if (page == null)
                {
                    logger.ErrorFormat("Can not find child transform in scene {0} named {1}", name, currentPageName);
                    return null;
                }
                return page;
            }
        }

        /// <summary>
        /// The top dialog if the current node has one, else its full-screen page. Null when nothing
        /// has been pushed yet.
        /// </summary>
        public string currentPageName
        {
            get
            {
                if (_pageStack == null)
                    return null;

                //一个都没有
                if (_pageStack.fullScreenPageCount == 0)
                    return null;
                else
                    return _pageStack.Peek();
            }
        }

        private PageStack.PageNode _currentPageNode
        {
            get
            {
                if (_pageStack.fullScreenPageCount == 0)
                    return null;
                else
                    return _pageStack.PeekNode();
            }
        }


        /// <summary>
        /// Same rule as PageStack.canPop: true with more than one full-screen page or with a dialog
        /// open.
        /// </summary>
        public bool hasPrePage
        {
            get
            {
                return _pageStack.canPop;
            }
        }

        /// <summary>
        /// Shows a node's full-screen page and then its dialogs in stack order. Pre-enter handlers
        /// are not called here, only post-enter, with null user data.
        /// </summary>
        Promise _ShowPages(PageStack.PageNode pageNode)
        {

            Func<Promise> showDialogs = () =>
            {
                return new Promise((resolver) =>
                {
                    var dialogIndex = 0;
                    Action step = null;
                    step = () =>
                    {
                        // Dialogs load one after another, each step starting only once the
                        // previous page is shown. The outer promise resolves after the last one.
                        if (dialogIndex >= pageNode.dialogCount)
                        {
                            resolver.Resolve(null);
                            return;
                        }
                        var dialogPageName = pageNode.GetDialog(dialogIndex);
                        // Focus goes only to the last dialog: with [X, Y], X is shown unfocused
                        // and Y focused. dialogIndex is compared before it is incremented.
                        _EnsurePageAsync(dialogPageName).Then(res =>
                        {
                            (res as UIPage).visible = true;
                            (res as UIPage).focused = dialogIndex == pageNode.dialogCount - 1;
                            EventDispatcher.Execute<IPagePostEnterHandler>((res as UIPage).gameObject, new PageTranscationContext() { userData = null }, CallOnPagePostEnter);
                            dialogIndex++;
                            step();
                            return null;
                        });

                    };
                    step();
                });
            };

            return _EnsurePageAsync(pageNode.name).Then(res =>
            {
                var pageRes = res as UIPage;
                pageRes.visible = true;
                //如果存在Dialog要显示，那么先不能设置pagera
                if (pageNode.dialogCount > 0)
                {
                    // The full-screen page stays unfocused here because a dialog takes focus.
                    return showDialogs();
                }
                else
                {
                    pageRes.focused = true;
                    EventDispatcher.Execute<IPagePostEnterHandler>(pageRes.gameObject, new PageTranscationContext() { userData = null }, CallOnPagePostEnter);
                    return null;
                }

            });
        }

        /// <summary>
        /// Only After events are raised here. With disableTouchInTrans, such an event re-enables
        /// the EventSystem stored by the last Before, if any.
        /// </summary>
        Promise _InternalBackAsync()
        {
            logger.Log("Call _InternalBackAsync");
            if (!hasPrePage)
            {
                logger.Log("Do not have pre page.");
                return Promise.Resolve(null);
            }

            string hidePageName = null;
            string showPageName = null;
            PageStack.PageNode showPageNode = null;
            var pageNode = _pageStack.PeekNode();
            // With a dialog on top, only that dialog is popped; the page beneath it was never
            // hidden, so focusing it is enough.
            if (pageNode.dialogCount > 0)
            {
                hidePageName = pageNode.Pop();
                showPageName = pageNode.Peek();
            }
            else
            {
                // Without dialogs, the whole node goes, and the node below must be shown again
                // because opening a full-screen page hid it.
                hidePageName = pageNode.name;
                _pageStack.Pop();
                showPageNode = _pageStack.PeekNode();
            }

            if (hidePageName != null)
            {
                var hide = GetPage(hidePageName);
                if (hide)
                {
                    hide.focused = false;
                    hide.visible = false;
                }
            }

            if (showPageName != null)
            {
                var show = GetPage(showPageName);
                if (show)
                    show.focused = true;
                _InvokePageTransitionEvent(
                    new SceneTransactionEventArgs(
                        PageTransactionType.Back
                        , PageTransactionMoment.After
                        , name
                        , showPageName
                        , hidePageName, null));
            }
            if (showPageNode != null)
            {
                // The After event waits until the restored node and its dialogs are shown.
                return _ShowPages(showPageNode).Then(x =>
                {
                    _InvokePageTransitionEvent(
                        new SceneTransactionEventArgs(
                            PageTransactionType.Back
                            , PageTransactionMoment.After
                            , name
                            , showPageNode.name
                            , hidePageName
                            , null));
                    return x;
                });
            }
            return Promise.Resolve(null);
        }

        /// <summary>
        /// Queued; resolves without change when there is no earlier page.
        /// </summary>
        public Promise BackAsync()
        {
            logger.Log("BackPromise");

            runningPromise = runningPromise.Then(_ =>
            {
                return _InitializeIfNot();
            }, _ => _InitializeIfNot()).Then(_ =>
            {
                return _InternalBackAsync();
            });

            return this.runningPromise;
        }

        /// <summary>
        /// Steps back one page at a time until the named page is on top; if the name is never
        /// reached, back stops at the bottom page and the promise resolves null.
        /// </summary>
        public Promise BackUntilAsync(string pageName)
        {
            logger.LogFormat("BackUntilPromise : {0}", pageName);

            runningPromise = runningPromise.Then(_ =>
             {
                 return _InitializeIfNot();
             }, _ => _InitializeIfNot())
            .Then(_ =>

             {
                 // Each back step waits for the previous one to finish before checking the current
                 // page again. Example: stack A, then B with dialog C; BackUntilAsync("A") pops C,
                 // then B, then resolves with page A.
                 return new Promise((resolver) =>
                 {
                     Promise.EventPromiseSuccess callback = null;

                     callback = res =>
                     {
                         if (currentPageName == pageName)
                         {
                             resolver.Resolve(GetPage(pageName));
                         }
                         else if (!hasPrePage)
                         {
                             resolver.Resolve(null);
                         }
                         else
                         {
                             _InternalBackAsync().Then(callback);
                         }
                         return res;
                     };
                     // Starts the checks synchronously; when the named page is already current,
                     // the promise resolves at once without any back step.
                     callback(null);
                 });
             });

            return runningPromise;
        }

        /// <summary>
        /// Reparents with worldPositionStays false, so the page keeps its local layout under the
        /// page root.
        /// </summary>
        void _AttachToCurrent(UIPage page)
        {
            if (page.scene != this)
            {
                logger.LogFormat("Attach ui {0} to scene {1}", page.name, name);
                page.transform.SetParent(pageRoot, false);
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("SceneName = " + name);
            return sb.ToString();
        }
    }

    /// <summary>
    /// For a To transition, fromPage is the previous full-screen name and toPage the requested
    /// page. For Back, toPage is the page shown and fromPage the page hidden, with null options.
    /// </summary>
    public class SceneTransactionEventArgs
    {
        public PageTransactionType transactionType { get; private set; }
        public PageTransactionMoment moment { get; private set; }
        private readonly string _sceneName;
        private readonly string _fromPage;
        private readonly string _toPage;
        private readonly PageTransactionOptions _transitiveOptions;

        public SceneTransactionEventArgs(PageTransactionType type, PageTransactionMoment moment
            , string sceneName, string targetPage, string fromPage,PageTransactionOptions options)
        {
            transactionType = type;
            this.moment = moment;
            _sceneName = sceneName;
            _toPage = targetPage;
            _fromPage = fromPage;
            _transitiveOptions = options;
        }

        public string sceneName { get { return _sceneName; } }
        public PageTransactionOptions transitiveOptions { get { return _transitiveOptions; } }
        public string fromPage { get { return _fromPage; } }
        public string toPage { get { return _toPage; } }
    }

    public class PageTransactionEventArgs
    {
    }

    public class PageTranscationContext
    {
        /// <summary>
        /// Set from PageTransactionOptions.userData on navigation, and null when pages are shown
        /// during restore or back.
        /// </summary>
        public object userData { get; internal set; }
    }
}
