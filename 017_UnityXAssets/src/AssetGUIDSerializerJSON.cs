/*
 * Writes an AssetGUIDCache as UTF-8 JSON with assetbundleName and a guids object that maps each
 * GUID to its path, which is the layout AssetGUIDDeserializerJSON reads back.
 */
using LitJson;
using Unity.XAssets;

namespace Unity.XAssets
{
    public class AssetGUIDSerializerJSON : IAssetGUIDCacheSerializer
    {
        const string _name = "JSON";

        public byte[] Serialize(AssetGUIDCache cache)
        {
            JsonData root = new JsonData();
            root["assetbundleName"] = cache.assetbundleName;
            JsonData guids = new JsonData();
            foreach (var kv in cache.dict)
            {
                guids[kv.Key] = kv.Value;
            }
            root["guids"] = guids;
            var jsonString = JsonMapper.ToJson(root);
            var bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
            // Parses the output once more and discards the result, so bytes the JSON deserializer
            // cannot read throw here.
            new AssetGUIDDeserializerJSON().Deserialize(bytes);

            return bytes;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
    }
}
