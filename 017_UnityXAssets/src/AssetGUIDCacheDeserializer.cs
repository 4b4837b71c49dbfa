/*
 * Decodes a GUID cache blob made of one byte giving the length of a UTF-8 serializer name, then
 * that name, then the payload, for example 4, JSON, payload. The payload goes to the deserializer
 * registered under that name; only the JSON one is registered, in the static constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Unity.XAssets
{
    public class AssetGUIDCacheDeserializer
    {
        static Dictionary<string, IAssetGUIDCacheDeserializer> _deserializers;
        static AssetGUIDCacheDeserializer()
        {
            _deserializers = new Dictionary<string, IAssetGUIDCacheDeserializer>();
            var deserializerJSON = new AssetGUIDDeserializerJSON();
            _deserializers.Add(deserializerJSON.Name, deserializerJSON);
        }

        public static AssetGUIDCache Deserialize(byte[] binary)
        {
            MemoryStream ms = new MemoryStream(binary);
            int length = ms.ReadByte();
            byte[] nameBytes = new byte[length];
            ms.Read(nameBytes, 0, length);
            var serializerName = Encoding.UTF8.GetString(nameBytes);
            byte[] rests = new byte[ms.Length - ms.Position];
            ms.Read(rests, 0, rests.Length);

            // A name with no registered deserializer throws KeyNotFoundException.
            return _deserializers[serializerName].Deserialize(rests);
        }
    }
}
