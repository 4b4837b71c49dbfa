/*
 * Turns UTF-8 JSON bytes into an AssetGUIDCache. The bundle name comes from assetbundleName, and
 * each GUID-to-path pair comes from the keys of the guids object. Its Name must match the tag
 * before the payload for AssetGUIDCacheDeserializer to select it.
 */
using LitJson;
using Unity.XAssets;

namespace Unity.XAssets
{
    public class AssetGUIDDeserializerJSON : IAssetGUIDCacheDeserializer
    {

        public string Name
        {
            get
            {
                return "JSON";
            }
        }

        public AssetGUIDCache Deserialize(byte[] binary)
        {
            var jsonstr = System.Text.Encoding.UTF8.GetString(binary);
            UnityEngine.Debug.Log(jsonstr.Length);
            UnityEngine.Debug.Log(jsonstr);
            var root = JsonMapper.ToObject(jsonstr);
            var name = (string)root["assetbundleName"];
            var guids = root["guids"];
            var result = new AssetGUIDCache(name);

            foreach (string guid in guids.Keys)
            {
                result.Add(guid, (string)guids[guid]);
            }
            return result;
        }
    }
}
