/*
 * Reads the pointer as a press position and a drag offset from it, in Input's screen pixels with y
 * pointing up. On Android and iOS it uses a single touch; elsewhere it uses the left mouse button.
 * LogPanel calls GetDownPos before GetDrag on each draw, so the drag is measured from the latest
 * press.
 */
using UnityEngine;

namespace MS.ULog
{
    public partial class ULogRuntimeGUI
    {

        //触摸，兼容鼠标
        public class GUITouch
        {
            Vector2 _downPos;

            public Vector2 GetDownPos()
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (Input.touches.Length == 1 && Input.touches[0].phase == TouchPhase.Began)
                    {
                        _downPos = Input.touches[0].position;
                        return _downPos;
                    }
                }
                else
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        _downPos.x = Input.mousePosition.x;
                        _downPos.y = Input.mousePosition.y;
                        return _downPos;
                    }
                }
                // Without a new press, the last remembered position is returned, so an ongoing
                // drag keeps its origin.
                return _downPos;
            }

            Vector2 _mousePosition;

            public Vector2 GetDrag()
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // Two or more fingers, or none, give no drag.
                    if (Input.touches.Length != 1)
                    {
                        return Vector2.zero;
                    }
                    return Input.touches[0].position - _downPos;
                }

                if (Input.GetMouseButton(0))
                {
                    _mousePosition = Input.mousePosition;
                    return _mousePosition - _downPos;
                }

                // No drag once the mouse button is released.
                return Vector2.zero;
            }
        }
    }
}
