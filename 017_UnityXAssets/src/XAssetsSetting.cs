/*
 * Reports the simulation mode, which is AssetBundle in every case, whatever group name is passed.
 */
using UnityEngine;

namespace Unity.XAssets
{
    public class XAssetsSetting  
    {
        public static AssetSimulateMode GetSimulateMode(string groupName)
        {
            return AssetSimulateMode.AssetBundle;
        }

        public static AssetSimulateMode simulateMode
        {
            get { return AssetSimulateMode.AssetBundle; }
        }
    }
}
