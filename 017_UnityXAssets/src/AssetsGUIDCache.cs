/*
 * Declares the simulation modes and the named serializer and deserializer interfaces that convert
 * an AssetGUIDCache to and from bytes.
 */
namespace Unity.XAssets
{
    public enum AssetSimulateMode
    {
        EditorDirect,
        AssetBundle,
    }

    public interface IAssetGUIDCacheDeserializer
    {
        AssetGUIDCache Deserialize(byte[] binary);
        string Name { get; }
    }
    public interface IAssetGUIDCacheSerializer
    {
        byte[] Serialize(AssetGUIDCache cache);
        string Name { get; }
    }
}
