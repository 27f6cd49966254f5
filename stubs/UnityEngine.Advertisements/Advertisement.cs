// Stand-in for UnityEngine.Advertisements (ads service): supported, ready once initialized, a shown ad finishes.
using System;
using StandIn;

namespace UnityEngine.Advertisements
{
    /// <summary>The ads service; no ad is played, Show reports its result on a later frame.</summary>
    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }

        public static bool isInitialized { get; internal set; }

        public static void Initialize(string _gameId, bool _testMode)
        {
            isInitialized = true;
        }

        public static bool IsReady(string _placementId)
        {
            return isInitialized;
        }

        /// <summary>Calls the result callback on a later frame: Finished when ready, else Failed.</summary>
        public static void Show(string _placementId, ShowOptions _options)
        {
            ShowResult result = IsReady(_placementId) ? ShowResult.Finished : ShowResult.Failed;
            ServiceRunner.NextFrame(() =>
            {
                if (_options != null && _options.resultCallback != null)
                {
                    _options.resultCallback(result);
                }
            });
        }
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}
