// Stand-in for the Unity engine: the scene, the messages Unity sends to scripts (by name, through
// the class chain, private ones too), deferred destruction and Instantiate. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Engine
    {
        /// <summary>Scene objects and scripts in creation order; prefab assets are not in them.</summary>
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        /// <summary>Frames run in this play session.</summary>
        internal static int frame;
        static bool started;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out var found))
            {
                return found;
            }
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                // Only a method with no parameters is matched, and Send passes no arguments. Unity
                // also calls message methods that take an argument, such as
                // OnApplicationPause(bool), but this stub never finds them.
                found = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            messages[(type, message)] = found;
            return found;
        }

        internal static bool HasMessage(MonoBehaviour b, string message)
        {
            return FindMessage(b.GetType(), message) != null;
        }

        /// <summary>An exception thrown by a message is logged, as Unity does, and the frame goes on.</summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            var method = FindMessage(b.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (ExitGUIException)
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>At the start of a play session Unity calls the [RuntimeInitializeOnLoadMethod] methods;
        /// the stand-in calls those of the loaded script assemblies (those that use UnityEngine) before
        /// the session's first frame.</summary>
        internal static void StartIfNot()
        {
            if (started)
            {
                return;
            }
            started = true;
            var scripts = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"));
            foreach (var assembly in scripts.ToArray())
            {
                foreach (var type in assembly.GetTypes())
                {
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                        {
                            // This stub calls every marked method at once, in reflection order,
                            // and ignores the attribute's RuntimeInitializeLoadType. Unity calls
                            // them at different points of startup according to that load type,
                            // before or after the first scene loads.
                            method.Invoke(null, null);
                        }
                    }
                }
            }
        }

        internal static void Restart()
        {
            sceneObjects.Clear();
            behaviours.Clear();
            frame = 0;
            started = false;
        }

        internal static List<GameObject> Tree(GameObject root)
        {
            var result = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                result.Add(t.gameObject);
                for (int i = t._children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t._children[i]);
                }
            }
            return result;
        }

        /// <summary>Brings every script under root to the state its object and flag ask for.</summary>
        internal static void Refresh(GameObject root)
        {
            foreach (var go in Tree(root))
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour b)
                    {
                        RefreshBehaviour(b);
                    }
                }
            }
        }

        /// <summary>Awake when first active (enabled or not), then OnEnable; OnDisable when it stops.</summary>
        internal static void RefreshBehaviour(MonoBehaviour b)
        {
            var go = b.go;
            if (b.destroyed || go.isAsset)
            {
                return;
            }
            if (b.running && !(b.enabled && go.activeInHierarchy))
            {
                b.running = false;
                Send(b, "OnDisable");
            }
            if (!go.activeInHierarchy || b.destroyed)
            {
                return;
            }
            if (!b.awakened)
            {
                b.awakened = true;
                Send(b, "Awake");
            }
            if (!b.running && b.enabled && go.activeInHierarchy && !b.destroyed)
            {
                b.running = true;
                Send(b, "OnEnable");
            }
        }

        internal static void SendToTree(GameObject root, string message)
        {
            foreach (var go in Tree(root))
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour b && b.awakened && !b.destroyed)
                    {
                        Send(b, message);
                    }
                }
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (go.GetComponent(required.type) == null)
                {
                    AddComponent(go, required.type);
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return ReplaceTransform(go, type);
            }
            var c = Create(type, go);
            go.components.Add(c);
            if (c is MonoBehaviour b && !go.isAsset)
            {
                behaviours.Add(b);
                RefreshBehaviour(b);
            }
            return c;
        }

        static Component Create(Type type, GameObject go)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            Serializer.InitDefaults(c);
            return c;
        }

        /// <summary>A RectTransform takes the place of the object's Transform, as in Unity.</summary>
        static Component ReplaceTransform(GameObject go, Type type)
        {
            var old = go.transform;
            if (type.IsInstanceOfType(old))
            {
                return old;
            }
            var t = (Transform)Create(type, go);
            t._parent = old._parent;
            t._children = old._children;
            t.localPosition = old.localPosition;
            t.localScale = old.localScale;
            if (t._parent != null)
            {
                t._parent._children[t._parent._children.IndexOf(old)] = t;
            }
            foreach (var child in t._children)
            {
                child._parent = t;
            }
            go.components[0] = t;
            return t;
        }

        /// <summary>Moves a hierarchy out of the scene: it becomes (part of) a prefab asset.</summary>
        internal static void MakeAsset(GameObject root)
        {
            foreach (var go in Tree(root))
            {
                go.isAsset = true;
                sceneObjects.Remove(go);
                behaviours.RemoveAll(b => b.go == go);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!obj || obj.destroyPending)
            {
                return;
            }
            obj.destroyPending = true;
            pendingDestroy.Add(obj);
        }

        internal static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var obj in list)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject root)
            {
                var tree = Tree(root);
                foreach (var go in tree)
                {
                    foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                    {
                        if (b.running)
                        {
                            b.running = false;
                            Send(b, "OnDisable");
                        }
                    }
                }
                foreach (var go in tree)
                {
                    foreach (var c in go.components.ToArray())
                    {
                        DestroyComponent(c);
                    }
                    go.destroyed = true;
                    sceneObjects.Remove(go);
                }
                root.transform.SetParentSilently(null);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.go.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b && !b.go.isAsset)
            {
                if (b.running)
                {
                    b.running = false;
                    Send(b, "OnDisable");
                }
                if (b.awakened)
                {
                    Send(b, "OnDestroy");
                }
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        internal static Object Instantiate(Object original)
        {
            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.CreateInstance(so.GetType());
                Serializer.Copy(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var source = original is Component component ? component.go : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source.transform, map).gameObject;
            foreach (var pair in map)
            {
                if (pair.Key is Component from)
                {
                    Serializer.Copy(from, pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = source.transform.position;
            foreach (var go in Tree(clone))
            {
                go.isAsset = false;
                sceneObjects.Add(go);
                behaviours.AddRange(go.components.OfType<MonoBehaviour>());
            }
            Refresh(clone);
            return map[original];
        }

        /// <summary>Makes the objects and components, outside the scene so that no message is sent yet.</summary>
        static Transform CloneTree(Transform source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            MakeAsset(go);
            go.SetActiveSilently(source.gameObject.activeSelf);
            go.layer = source.gameObject.layer;
            go.tag = source.gameObject.tag;
            map[source.gameObject] = go;
            foreach (var c in source.gameObject.components)
            {
                Component copy;
                if (c is Transform)
                {
                    copy = ReplaceTransform(go, c.GetType());
                    ((Transform)copy).localPosition = source.localPosition;
                    ((Transform)copy).localScale = source.localScale;
                }
                else
                {
                    copy = Create(c.GetType(), go);
                    go.components.Add(copy);
                    if (c is Behaviour from)
                    {
                        ((Behaviour)copy).SetEnabledSilently(from.enabled);
                    }
                }
                map[c] = copy;
            }
            foreach (var child in source._children)
            {
                CloneTree(child, map).SetParentSilently(go.transform);
            }
            return go.transform;
        }
    }
}
