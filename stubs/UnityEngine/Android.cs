// Stand-in for the Unity engine: the Java bridge of Unity's Android player. No Android device or
// Java VM is here; the one object the packages ask for, the player's current activity, is a plain
// object that names its Java class. Not Unity's code.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string _className;

        internal AndroidJavaObject(string className)
        {
            _className = className;
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return "AndroidJavaObject(" + _className + ")";
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        static readonly AndroidJavaObject currentActivity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");

        public AndroidJavaClass(string className) : base(className)
        {
        }

        /// <summary>UnityPlayer.currentActivity is the player's activity; there is no other static field to read.</summary>
        public T GetStatic<T>(string fieldName)
        {
            if (_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
            {
                return (T)(object)currentActivity;
            }
            throw new InvalidOperationException("No Java VM: " + _className + "." + fieldName + " can not be read");
        }
    }
}
