// Stand-in for UnityEngine's AssetBundle and AssetBundleRequest (a downloaded bundle; no asset can be built from it here).
namespace UnityEngine
{
    /// <summary>
    /// A downloaded bundle. The stand-in has no way to turn the served data into assets, so every load gives null.
    /// </summary>
    public class AssetBundle : Object
    {
        public AssetBundleRequest LoadAssetAsync(string _name)
        {
            return new AssetBundleRequest(null);
        }

        public void Unload(bool _unloadAllLoadedObjects)
        {
            destroyed = true;
        }
    }

    /// <summary>A load from a bundle; done at once.</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object _asset)
        {
            asset = _asset;
            done = true;
        }

        public Object asset { get; private set; }
    }
}
