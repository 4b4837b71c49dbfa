    /*
     * Component pools that load a prefab through XAssets and instantiate it when the pool is
     * empty, and otherwise defer to the ComponentPool base Request. The generic form fetches the
     * component by its type parameter. The non-generic subclass stores a runtime Type and fetches
     * that instead, reusing the path and logger of the generic base.
     */
    using System;
    using UnityEngine;
    using MS.CommonUtils;
    namespace Unity.XAssets
    {
        public class ComponentAssetsPool<T> : ComponentPool<T> where T : Component
        {
            private string _assetPath;
            protected static MS.ULog.ULogSystem.Logger logger
            {
                get
                {
                    return MS.ULog.ULogSystem.GetLogger(typeof(ComponentAssetsPool));
                }
            }

            /// <summary>
            /// name goes to the base pool's constructor; the one-argument overload below builds it
            /// as "Pool(TypeName)".
            /// </summary>
            public ComponentAssetsPool(string assetPath, string name) : base(name)
            {
                _assetPath = assetPath;
            }
            protected string assetPath
            {
                get { return _assetPath; }
            }

            public ComponentAssetsPool(string assetPath)
                :base("Pool(" + typeof(T).Name + ")")
            {
                _assetPath = assetPath;
            }

            public override T Request()
            {
                // An empty pool loads and instantiates a fresh copy on every call. A missing
                // prefab is logged and yields default(T), which is null for components.
                if (Count == 0)
                {
                    var prefab = XAssets.Load<GameObject>(_assetPath);
                    if (!prefab)
                    {
                        logger.ErrorFormat("Can not load prefab at:{0}", _assetPath);
                        return default(T);
                    }

                    return GameObject.Instantiate(prefab).GetComponent<T>();
                }
                return base.Request();
            }
        }

        public class ComponentAssetsPool : ComponentAssetsPool<Component>
        {
            Type _assetType;
            public ComponentAssetsPool(string assetPath, Type assetType) : base(assetPath)
            {
                _assetType = assetType;
            }

            public override Component Request()
            {
                if (Count == 0)
                {
                    var prefab = XAssets.Load<GameObject>(assetPath);
                    if (!prefab)
                    {
                        logger.ErrorFormat("Can not load prefab at:{0}", assetPath);
                        return null;
                    }
                    // GetComponent(Type) returns Component, so the component found by _assetType
                    // fits the return type without a cast.
                    return GameObject.Instantiate(prefab).GetComponent(_assetType);
                }
                return base.Request();
            }
        }
    }
