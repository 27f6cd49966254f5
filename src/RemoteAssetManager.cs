/*
 * Downloads asset bundles one at a time from a remote server, keeps the loaded bundles by name,
 * and loads components out of them asynchronously. RequestAssetBundle only adds to a queue. Each
 * frame, Update calls checkDownloads, which finishes the active request and then starts the next
 * queued one, and then polls pending asset loads. The singleton lives on its own GameObject,
 * created on demand and kept across scene loads.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using aldetor.util;

namespace aldetor
{
    [Serializable]
    public class RemoteAssetBundleIdentifier
    {
        public string name;
        public string hash;
        public string crc;

        /// <summary>
        /// The hash and crc are kept as strings for serialization and parsed only when a download
        /// is queued; a malformed value makes the parse throw.
        /// </summary>
        public Hash128 GetHash()
        {
            return Hash128.Parse(hash);
        }

        public uint GetCrc()
        {
            return uint.Parse(crc);
        }
    }

    public class RemoteAssetManager : MonoBehaviour
    {

        private static RemoteAssetManager instance;
        private class DowloadQueueInfo
        {
            public string Name;
            public Hash128 Hash;
            public uint CRC;
            /// <summary>
            /// When set, the downloaded bundle is unloaded again right away instead of being kept.
            /// </summary>
            public bool PrefetchOnly;
        }

        private UnityWebRequest activeRequest;
        private DowloadQueueInfo activeRequestInfo;
        private string assetURL = "https://assets.example/game-assets/";
        /// <summary>
        /// Processed first in, first out, with a single request active at a time.
        /// </summary>
        private List<DowloadQueueInfo> downloadQueue = new List<DowloadQueueInfo>();

        private Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();

        public static RemoteAssetManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // AddComponent runs Awake immediately, and Awake sets instance, so the getter
                    // can return it on this same call.
                    GameObject go = new GameObject("RemoteAssetManager");
                    go.AddComponent<RemoteAssetManager>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            // A second copy destroys its own GameObject, leaving the existing instance in charge.
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private string getRemoteURL(string _bundleName)
        {
            // Any platform other than iPhone, the editor included, reads from the android folder.
            var url = assetURL + "android/" + _bundleName;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                url = assetURL + "ios/" + _bundleName;
            }

            return url;
        }

        private void checkDownloads()
        {
            // A finished request is cleared even if it produced no bundle, so a failed download is
            // dropped without an event or a retry.
            if (activeRequest != null && activeRequest.isDone)
            {
                var dlh = activeRequest.downloadHandler as DownloadHandlerAssetBundle;
                if (dlh != null)
                {
                    var bundle = dlh.assetBundle;
                    if (bundle != null)
                    {
                        if (activeRequestInfo.PrefetchOnly)
                        {
                            bundle.Unload(true);
                        }
                        else
                        {
                            // A second bundle with a name that is already loaded is unloaded at
                            // once and the first one is kept.
                            if (assetBundles.ContainsKey(activeRequestInfo.Name))
                            {
                                bundle.Unload(true);
                            }
                            else
                            {
                                assetBundles.Add(activeRequestInfo.Name, bundle);
                            }
                        }

                        // Raised for prefetch downloads and for duplicates as well, whenever the
                        // download produced a bundle.
                        if (AssetBundleLoaded != null)
                        {
                            AssetBundleLoaded(activeRequestInfo.Name);
                        }
                    }
                }
                activeRequest = null;
                activeRequestInfo = null;
            }

            // Can start in the same frame in which the previous request finished. A queued entry
            // whose bundle is already loaded is removed without a request, and the next entry
            // waits until the next frame.
            if (activeRequest == null && downloadQueue.Count > 0)
            {
                var nextInQueue = downloadQueue[0];
                downloadQueue.RemoveAt(0);

                if (!assetBundles.ContainsKey(nextInQueue.Name))
                {
                    // The remote file name is the bundle name followed by an underscore and its
                    // hash, and the handler checks the download against the same hash and CRC.
                    var url = getRemoteURL(nextInQueue.Name + "_" + nextInQueue.Hash.ToString());

                    activeRequestInfo = nextInQueue;
                    activeRequest = new UnityWebRequest(url);
                    DownloadHandlerAssetBundle dlh = new DownloadHandlerAssetBundle(activeRequest.url, nextInQueue.Hash, nextInQueue.CRC);
                    activeRequest.downloadHandler = dlh;
                    activeRequest.Send();
                }
            }
        }

        public event System.Action<string> AssetBundleLoaded;

        public void RequestAssetBundle(RemoteAssetBundleIdentifier _bundleId)
        {
            var queueInfo = new DowloadQueueInfo();
            queueInfo.Name = _bundleId.name;
            queueInfo.Hash = _bundleId.GetHash();
            queueInfo.CRC = _bundleId.GetCrc();
            downloadQueue.Add(queueInfo);
        }

        /// <summary>
        /// Unloads each bundle together with its loaded objects, then forgets them all, so later
        /// asset requests for these names do nothing.
        /// </summary>
        public void UnloadAllBundles()
        {
            foreach (AssetBundle asset in assetBundles.Values)
            {
                asset.Unload(true);
            }
            assetBundles.Clear();
        }

        public bool IsBundleLoaded(RemoteAssetBundleIdentifier _bundleId)
        {
            return assetBundles.ContainsKey(_bundleId.name);
        }

        private DelayableTaskQueue delayableTasks = new DelayableTaskQueue();

        /// <summary>
        /// Does nothing if the bundle is not loaded, so in that case the callback is never called.
        /// Otherwise the callback receives the T component on the loaded GameObject, or null if the
        /// asset is not a GameObject.
        /// </summary>
        public void GetAsset<T>(string _bundleName, string _path, System.Action<T> _callback) where T : class
        {
            if (assetBundles.ContainsKey(_bundleName))
            {
                var bundle = assetBundles[_bundleName];
                var request = bundle.LoadAssetAsync(_path);

                // The delegate is polled from Update; it answers true once it has delivered the
                // result and false while the load is still running.
                var dt = new DelayableTaskQueue.DelayableTask(delegate() {
                    if(request.isDone)
                    {
                        var asset = request.asset as GameObject;
                        if (asset != null)
                        {
                            _callback(asset.GetComponent<T>());
                        }
                        else
                        {
                            _callback(null);
                        }

                        return true;
                    }

                    return false;
                });

                delayableTasks.AddDelayableTask(dt);
            }
        }

        private void Update()
        {
            // Download handling runs before the asset-load polling in each frame.
            this.checkDownloads();

            delayableTasks.ProcessTasks();
        }

    }
}
