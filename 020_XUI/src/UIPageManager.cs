/*
 * Resolves pages by name through a cache of live pages and a loader that must be registered before
 * any load. LoadAsync returns the cached page, the pending promise for that name, or starts a load
 * that renames the page to the requested name and caches it. Either outcome of that load drops the
 * pending entry. Load works synchronously but refuses a name that is loading asynchronously. Get
 * drops entries for destroyed pages as it meets them.
 */
using MS.Task;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XUI {

    public class UIPageManager {
        
        /// <summary>
        /// Supplies pages to the manager; if LoadAsync does not resolve with a UIPage, the returned
        /// load is rejected.
        /// </summary>
        public interface PageLoader {
            Promise LoadAsync(string panelName);
            UIPage Load(string panelName);
        }

        private static PageLoader _loader;
        public static void RegisterLoader(PageLoader loader) {
            _loader = loader;
        }
        private static void AssertPageLoader() {
            if (_loader == null) {
                throw new Exception ("PanelLoader need to be registered before you call load");
            }
        }

        private static Dictionary<string, UIPage> _cachedPages = new Dictionary<string, UIPage> ();
        private static Dictionary<string, Promise> _pageLoadingActions = new Dictionary<string, Promise>();
        public static Promise LoadAsync (string pageName) {
            UIPage page = Get (pageName);
            if (page) {
                return Promise.Resolve (page);
            }

            AssertPageLoader ();

            // Concurrent requests for one name share a single promise, so the loader runs once per
            // name until that promise settles.
            if (_pageLoadingActions.ContainsKey (pageName)) {
                return _pageLoadingActions [pageName];
            }
            Promise loading = _loader.LoadAsync(pageName)
                .Then(delegate(object value) {
                    // Removed before the null check so that a failed or empty load can be
                    // requested again.
                    _pageLoadingActions.Remove(pageName);
                    page = value as UIPage;
                    if (!page) {
                        return Promise.Reject("panel loaded is null");
                    }
                    // The cache is keyed by GameObject name, so renaming makes the key match the
                    // name callers pass to Get.
                    page.name = pageName;
                    AddToCache(page);
                    return page;
                }, delegate(object err) {
                    _pageLoadingActions.Remove(pageName);
                    return Promise.Reject(err);
                });
            _pageLoadingActions.Add(pageName, loading);
            return loading;
        }

        public static UIPage Load (string pageName) {
            AssertPageLoader ();
            if (_pageLoadingActions.ContainsKey (pageName)) {
                throw new Exception (string.Format ("Page {0} is in async loading now. you can not duplicate load it!", pageName));
            }

            UIPage page = Get (pageName);
            if (page) {
                return page;
            }
            page = _loader.Load (pageName);
            page.name = pageName;
            AddToCache (page);
            return page;
        }

        /// <summary>
        /// Unity's overloaded null check catches destroyed pages, and aboutToDestroy the pages that
        /// Destroy() removes at the end of the frame; their stale entries are dropped here and null
        /// is returned.
        /// </summary>
        public static UIPage Get( string panelName ) {
            if (_cachedPages.ContainsKey (panelName)) {
                UIPage panel = _cachedPages [panelName];
                if (panel && !panel.aboutToDestroy) {
                    return panel;
                } else {
                    _cachedPages.Remove (panelName);
                }
            }
            return null;
        }

        public static void AddToCache( UIPage panel ) {
            // A second page with an existing name is ignored, and the first stays cached until it
            // is removed or Get finds it destroyed.
            if (_cachedPages.ContainsKey (panel.name)) {
                return;
            }
            _cachedPages.Add (panel.name, panel);
        }

        public static void RemoveFromCache( UIPage panel ) {
            // The identity check keeps the destruction of an ignored duplicate from unregistering
            // the page cached under the same name.
            if (_cachedPages.ContainsKey (panel.name) && _cachedPages [panel.name] == panel) {
                _cachedPages.Remove (panel.name);
            }
        }

    }
}
