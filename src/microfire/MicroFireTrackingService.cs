/*
 * Sends queued tracking events to the server in batches of at most ten, one request at a time, on
 * an interval callback. Sending skips ticks in exclusive mode or without a session. The events are
 * joined with "##", and the joined text plus HASH_KEY is SHA-256 hashed and base64 encoded as the
 * hash field. A successful reply's ackSeq is passed back to TrackingManager.
 */
using aldetor.tracking;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace aldetor.microfire {
    public class MicroFireTrackingService {
        private static MicroFireTrackingService instance;
        /// <summary>
        /// Cleared in onTrackerResponse for every status, so only one tracker request is in flight.
        /// </summary>
        private bool requestActive;
        private bool initialized;

        private static readonly string HASH_KEY = "YOUR_HASH_KEY";

        private MicroFireTrackingService() {
        }

        public static MicroFireTrackingService Instance {
            get {
                if (instance == null) {
                    instance = new MicroFireTrackingService();
                }
                return instance;
            }
        }

        public void Initialize() {
            if (!initialized) {
                initialized = true;
                MicroFireService.Instance.AddIntervall10Callback(update);
            }
        }

        private void update() {
            if (!MicroFireService.Instance.IsExclusiveMode && MicroFireUserService.Instance.HasSessionId && !requestActive) {
                // Fetches at most ten events per request.
                var queued = TrackingManager.Instance.GetQueuedEvents(10);
                if (queued.Count > 0) {
                    requestActive = true;
                    StringBuilder builder = new StringBuilder();
                    for (int i = 0; i < queued.Count; i++) {
                        if (i > 0) {
                            builder.Append("##");
                        }
                        builder.Append(queued[i]);
                    }

                    // Hash
                    var stringToHash = builder.ToString() + HASH_KEY;
                    // The data field carries the same joined text without HASH_KEY, so only the
                    // hash depends on the key.
                    SHA256Managed sha = new SHA256Managed();
                    byte[] hashBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(stringToHash));
                    string hash = Convert.ToBase64String(hashBytes);

                    // Req
                    Dictionary<string, string> postParams = new Dictionary<string, string>();
                    postParams.Add("sessionId", MicroFireUserService.Instance.SessionId);
                    postParams.Add("action", "track");
                    postParams.Add("data", builder.ToString());
                    postParams.Add("hash", hash);
                    MicroFireService.Instance.QueueRequest("/v1/tracker", postParams, onTrackerResponse);
                }
            }
        }

        private void onTrackerResponse(int _status, string _response) {
            if (_status == 200) {
                try {
                    // JsonUtility throws ArgumentException on a malformed body; catching it keeps
                    // requestActive from staying set.
                    var response = JsonUtility.FromJson<TrackerResponse>(_response);
                    if (response != null) {
                        TrackingManager.Instance.SetAckSequenceNumber(response.ackSeq);
                    }
                } catch (ArgumentException) {
                    // Malformed body acknowledges nothing.
                }
            }

            // A 401 invalidates the session, so later ticks skip sending until a new session id
            // exists.
            if (_status == 401) {
                // Unauthorized, invalidate session for next request
                MicroFireUserService.Instance.InvalidateSession();
            }
            requestActive = false;
        }

        [Serializable]
        public class TrackerResponse {
            public int ackSeq;
        }
    }
}
