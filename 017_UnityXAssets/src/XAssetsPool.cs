    /*
     * Object pool for assets loaded by path, which sorts T at construction into GameObject,
     * Component or plain asset. Request reuses the most recently released object and reactivates
     * it. Only when the pool is empty does it load the asset through XAssets: it instantiates a
     * new copy for GameObjects and Components and returns the loaded asset itself for any other
     * type. Release deactivates scene objects and stores them for reuse.
     */
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    namespace Unity.XAssets
    {
        public class XAssetsPool<T> where T : UnityEngine.Object
        {
            private enum AssetType
            {
                GameObject,
                Component,
                Assets,
            }
            List<T> _cache = new List<T>();
            private string _path;
            private AssetType _type;

            public XAssetsPool(string assetPath)
            {
                _path = assetPath;
                // The kind is computed once here from T, so each Request only compares an enum.
                if (typeof(T).IsSubclassOf(typeof(Component)))
                {
                    _type = AssetType.Component;
                }
                else if (typeof(T) == typeof(GameObject))
                {
                    _type = AssetType.GameObject;
                }
                else
                {
                    _type = AssetType.Assets;
                }
            }

            public T Request()
            {
                if (_cache.Count != 0)
                {
                    // Takes from the end of the list, so objects come back last-released-first and
                    // the removal shifts no other items.
                    var value = _cache[_cache.Count - 1];
                    _cache.RemoveAt(_cache.Count - 1);
                    // Undoes the SetActive(false) done in Release; for a component, the whole
                    // GameObject it sits on is reactivated.
                    if (value is GameObject)
                    {
                        ((GameObject)(object)value).SetActive(true);
                    }
                    else if (value is Component)
                    {
                        ((Component)(object)value).gameObject.SetActive(true);
                    }
                    return value;
                }

                if (_type == AssetType.Component)
                {
                    var prefab = XAssets.Load<GameObject>(_path);
                    if (!prefab)
                    {
                        Debug.LogError("can not load prefab at:" + _path);
                        return default(T);
                    }

                    // GetComponent<T> runs on the new instance, so the caller gets that component
                    // of a fresh clone, not of the prefab asset.
                    return GameObject.Instantiate(prefab).GetComponent<T>();
                }
                if (_type == AssetType.GameObject)
                {
                    var prefab = XAssets.Load<GameObject>(_path);
                    if (!prefab)
                    {
                        Debug.LogError("can not load prefab at:" + _path);
                        return default(T);
                    }
                    return (T)(object)GameObject.Instantiate(prefab);
                }
                else if (_type == AssetType.Assets)
                {
                    // Plain assets are not instantiated: the loaded object is returned as it is.
                    return XAssets.Load<T>(_path);
                }
                else
                {
                    throw new Exception("unimplemented asset type:" + _type);
                }
            }

            public void Release(T value)
            {
                // Deactivated objects stay in the scene while pooled; plain assets are stored
                // unchanged.
                _cache.Add(value);
                if (value is GameObject)
                {
                    ((GameObject)(object)value).SetActive(false);
                }
                else if (value is Component)
                {
                    ((Component)(object)value).gameObject.SetActive(false);
                }
            }

            public int count
            {
                get { return _cache.Count; }
            }
        }
    }
