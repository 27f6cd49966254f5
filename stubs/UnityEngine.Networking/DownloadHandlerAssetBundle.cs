// Stand-in for UnityEngine.Networking's DownloadHandlerAssetBundle (a bundle from a successful answer).
namespace UnityEngine.Networking
{
    /// <summary>Makes an AssetBundle of a 2xx answer; no cache and no CRC check.</summary>
    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string url;
        private long status;
        private AssetBundle bundle;

        public DownloadHandlerAssetBundle(string _url, Hash128 _hash, uint _crc)
        {
            url = _url;
        }

        /// <summary>The bundle, or null while no successful answer is in.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if ((object)bundle == null && status >= 200 && status < 300)
                {
                    bundle = new AssetBundle(url, data);
                }
                return bundle;
            }
        }

        internal override void Receive(byte[] _body, long _responseCode)
        {
            base.Receive(_body, _responseCode);
            status = _responseCode;
        }
    }
}
