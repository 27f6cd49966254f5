// Stand-in for UnityEngine's AssetBundle and AssetBundleRequest (a downloaded bundle whose assets are prefab descriptions).
using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A downloaded bundle. Its data here is JSON text naming each asset's prefab description ({"Asset": {"$prefab": ...}}),
    /// the format of a prefab file under Resources; a load of an asset it doesn't hold (or of data that isn't such JSON)
    /// gives null.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly string url;
        private readonly JObject assets;

        internal AssetBundle(string _url, byte[] _data)
        {
            url = _url;
            try
            {
                assets = JObject.Parse(Encoding.UTF8.GetString(_data ?? new byte[0]));
            }
            catch (Exception)
            {
                assets = null;
            }
        }

        public AssetBundleRequest LoadAssetAsync(string _name)
        {
            JObject prefab = destroyed ? null : assets?[_name] as JObject;
            return new AssetBundleRequest(prefab == null ? null : Resources.PrefabFromJson(url + "#" + _name, prefab));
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
