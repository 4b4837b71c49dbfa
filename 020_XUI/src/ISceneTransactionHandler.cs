/*
 * Declares the enums and callback interfaces that UI components implement to hear about page
 * transitions, focus and visibility changes; UIVisiblity calls IUIVisibleHandler implementers on
 * its GameObject through EventDispatcher.
 */
using UnityEngine;
using XUI;

namespace XUI
{
    public enum PageTransactionType
    {
        To,
        Back,
    }

    public enum PageTransactionMoment
    {
        Before,
        After,
    }

    public interface IPagePreEnterHandler
    {
        void OnPagePreEnter(PageTranscationContext ctx);
    }

    public interface IPagePostEnterHandler
    {
        void OnPagePostEnter(PageTranscationContext ctx);
    }

    public enum PageType
    {
        FullScreen,
        Dialog,
    }

    public interface ISceneTransactionHandler
    {
        void OnPageTransaction(SceneTransactionEventArgs args);
    }

    public interface IUIFocusHandler
    {
        void OnUIFocusChanged(bool focused);
    }

    public interface IUIVisibleHandler
    {
        void OnVisibleChangedInHierarchy(bool visible);
    }
}
