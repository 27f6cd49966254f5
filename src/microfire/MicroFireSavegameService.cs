/*
 * Keeps local save files in step with a server copy through two interval callbacks that Initialize
 * registers with MicroFireService. The state check fetches a save summary at most every 300
 * seconds and caches each file's server hash and playtime, the summary meta and the highest game
 * version. The push callback compares every local file state against that cache and sends all
 * outdated files in one signed batch, at most every 60 seconds unless forced. A newer server file
 * raises NewerCloudSaveGameStateDetected and blocks pushes until ClearConflict, while SyncPull
 * downloads every local file id and overwrites local saves only when all of them arrive.
 */
using aldetor.savegame;
using aldetor.util;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
namespace aldetor.microfire {
          public class MicroFireSavegameService {
                    /// <summary>
                    /// Created on the first Instance access; the private constructor leaves
                    /// Instance as the only way to obtain an object.
                    /// </summary>
                    private static MicroFireSavegameService instance;
                    private bool initialized;
                    /// <summary>
                    /// True while a summary request is outstanding; onStateRequestResponse clears
                    /// it for every status, so a failed check is retried on a later tick.
                    /// </summary>
                    private bool checkStateRequestActive;
                    /// <summary>
                    /// Highest parseable gameVersion among the entries of the last successful
                    /// summary; null before any summary or when no entry parses.
                    /// </summary>
                    private Version serverStateGameVersion;
                    /// <summary>
                    /// Starts at default(DateTime), so the first check finds far more than 300
                    /// seconds elapsed and fires at once.
                    /// </summary>
                    private DateTime lastServerStateUpdate;
                    /// <summary>
                    /// Set only after a 200 summary. Pushes wait for it because with an empty cache
                    /// isOutdatedOnServer returns true for every file, which would upload them all.
                    /// </summary>
                    private bool serverStateUpdated;
                    /// <summary>
                    /// Starts at default(DateTime), so the first non-forced push is not throttled.
                    /// </summary>
                    private DateTime lastSyncPush;
                    /// <summary>
                    /// True from queueing a batch until onBatchUpdateResponse runs, so only one
                    /// push is in flight at a time.
                    /// </summary>
                    private bool pushRequestActive;
                    /// <summary>
                    /// Set when a forced push could not start; onBatchUpdateResponse runs it once
                    /// after the current push finishes.
                    /// </summary>
                    private bool priorityPushQueued;
                    /// <summary>
                    /// Maps each requested file id to its pull response; a null value means that
                    /// file has not arrived yet, or its request failed.
                    /// </summary>
                    public Dictionary<string, RetriveFileResponse> pullResponses = new Dictionary<string, RetriveFileResponse>();

                    /// <summary>
                    /// Key passed to AdminHelper.GetSignedBody when the batch push body is built.
                    /// </summary>
                    private string API_KEY = "YOUR_API_KEY";

                    private MicroFireSavegameService() {
                    }

                    public static MicroFireSavegameService Instance {
                              get {
                                        if (instance == null) {
                                                  instance = new MicroFireSavegameService();
                                        }
                                        return instance;
                              }
                    }

                    public void Initialize() {
                              if (!initialized) {
                                        initialized = true;
                                        // The initialized flag keeps these callbacks from being
                                        // registered twice when Initialize is called again.
                                        MicroFireService.Instance.AddIntervall10Callback(checkServerState);
                                        MicroFireService.Instance.AddIntervall10Callback(syncFileToServerCb);
                              }
                    }

                    /// <summary>
                    /// True when either version is unknown or unparseable, otherwise only when the
                    /// running game is at least the newest version on the server. Example: game
                    /// 1.2.0 against a server version of 1.3.0 compares below zero, so the result
                    /// is false.
                    /// </summary>
                    public bool ServerStateSupported {
                              get {
                                        Version gameVersion = GameUtil.ParseVersion(Application.version);
                                        if (gameVersion == null || serverStateGameVersion == null) {
                                                  return true;
                                        }
                                        return gameVersion.CompareTo(serverStateGameVersion) >= 0;
                              }
                    }

                    /// <summary>
                    /// Last known server hash and playtime per file id, filled from summaries and
                    /// from confirmed batch pushes. Entries are never removed, so a file missing
                    /// from a later summary keeps its old values.
                    /// </summary>
                    private Dictionary<string, ServerFileState> serverStateCache = new Dictionary<string, ServerFileState>();
                    /// <summary>
                    /// Replaced in full on every successful summary; a later duplicate key
                    /// overwrites an earlier one.
                    /// </summary>
                    private Dictionary<string, string> serverStateMeta = new Dictionary<string, string>();

                    /// <summary>
                    /// Returns null when the key is unknown, including before the first summary.
                    /// </summary>
                    public string GetServerStateMeta(string _key) {
                              if (serverStateMeta.ContainsKey(_key)) {
                                        return serverStateMeta[_key];
                              }
                              return null;
                    }

                    // Server state updated?
                    private bool isServerStateUpdated {
                              get {
                                        return serverStateUpdated;
                              }
                    }

                    // Is the local file newer than the file on the server?
                    private bool isOutdatedOnServer(string _fileId, string _hash, long _playTime) {
                              if (!serverStateCache.ContainsKey(_fileId)) {
                                        return true;
                              }
                              if (serverStateCache[_fileId].Hash == _hash) {
                                        return false;
                              } else {
                                        return serverStateCache[_fileId].Playtime < _playTime;
                              }
                    }

                    // Has server a newer file than file in local state?
                    private bool isNewerOnServer(string _fileId, string _hash, long _playTime) {
                              if (!serverStateCache.ContainsKey(_fileId)) {
                                        return false;
                              }
                              if (serverStateCache[_fileId].Hash == _hash) {
                                        return false;
                              } else {
                                        return serverStateCache[_fileId].Playtime > _playTime;
                              }
                    }

                    // Check server state. Do not sync if server have state is the closest.
                    private void checkServerState() {
                              // Skips the check without a session or while a summary request is
                              // pending.
                              if (MicroFireUserService.Instance.HasSessionId && !checkStateRequestActive) {
                                        // Five-minute throttle. lastServerStateUpdate is set only
                                        // on success, so failed checks repeat on every tick.
                                        if (DateTime.UtcNow.Subtract(lastServerStateUpdate).TotalSeconds > 300) {
                                                  checkStateRequestActive = true;
                                                  MicroFireService.Instance.QueueRequest(
                                                            "/v2/savegame?sessionId=" + MicroFireUserService.Instance.SessionId,
                                                            null,
                                                            onStateRequestResponse);
                                        }
                              }
                    }

                    /// <summary>
                    /// A 401 invalidates the session; any status other than 200 or 401 leaves the
                    /// cache, meta and version as they were.
                    /// </summary>
                    private void onStateRequestResponse(int _status, string _text) {
                              checkStateRequestActive = false;
                              if (_status == 401) {
                                        MicroFireUserService.Instance.InvalidateSession();
                              } else if (_status == 200) {
                                        // Reset so the version reflects only the entries of this
                                        // response.
                                        serverStateGameVersion = null;
                                        var response = JsonUtility.FromJson<SaveGameSummaryResponse>(_text);
                                        for (int i = 0; i < response.savedFiles.Count; i++) {
                                                  var entry = response.savedFiles[i];
                                                  // Entries are updated in place, so files missing
                                                  // from this response keep their earlier cached
                                                  // values.
                                                  if (!serverStateCache.ContainsKey(entry.fileId)) {
                                                            serverStateCache.Add(entry.fileId, new ServerFileState());
                                                  }
                                                  serverStateCache[entry.fileId].Playtime = entry.playtime;
                                                  serverStateCache[entry.fileId].Hash = entry.hash;

                                                  var entryV = GameUtil.ParseVersion(entry.gameVersion);
                                                  if (entryV != null) {
                                                            // Keeps the maximum; entries whose version does not
                                                            // parse are skipped and cannot lower it.
                                                            if (serverStateGameVersion == null || entryV.CompareTo(serverStateGameVersion) > 0) {
                                                                      serverStateGameVersion = entryV;
                                                            }
                                                  }
                                        }
                                        // Meta
                                        serverStateMeta.Clear();
                                        // Meta was cleared just before this loop, so a key missing
                                        // from this response disappears.
                                        for (int i = 0; i < response.meta.Count; i++) {
                                                  var entry = response.meta[i];
                                                  if (serverStateMeta.ContainsKey(entry.key)) {
                                                            serverStateMeta[entry.key] = entry.value;
                                                  } else {
                                                            serverStateMeta.Add(entry.key, entry.value);
                                                  }
                                        }
                                        lastServerStateUpdate = DateTime.UtcNow;
                                        // Pushes are allowed only after this point; the check for
                                        // newer server files runs right after it, on the same
                                        // fresh cache.
                                        serverStateUpdated = true;
                                        // Check states for overwrites
                                        checkIfServerStateIsNewer();
                              }
                    }

                    /// <summary>
                    /// Records what the server confirmed, so the next push sees equal hashes and
                    /// skips these files.
                    /// </summary>
                    private void updateServerState(string _fileId, string _hash, long _playtime) {
                              if (!serverStateCache.ContainsKey(_fileId)) {
                                        serverStateCache.Add(_fileId, new ServerFileState());
                              }
                              serverStateCache[_fileId].Playtime = _playtime;
                              serverStateCache[_fileId].Hash = _hash;
                    }

                    private void syncFileToServerCb() {
                              syncFilesToServer(false);
                    }

                    /// <summary>
                    /// Returns true whenever the gate and throttle pass, even when no file needed
                    /// sending and no request went out. It returns false when the server state is
                    /// not loaded yet, a conflict is pending, there is no session, a push is in
                    /// flight, or the throttle blocks. NotifyPriotiyPush queues a retry only on
                    /// false.
                    /// </summary>
                    private bool syncFilesToServer(bool _force) {
                              if (isServerStateUpdated && !HasNewerCloudSaveState && MicroFireUserService.Instance.HasSessionId && !pushRequestActive) {
                                        // _force skips only this 60-second throttle, not the
                                        // conditions above.
                                        if (!_force && DateTime.UtcNow.Subtract(lastSyncPush).TotalSeconds <= 60) {
                                                  return false;
                                        }

                                        // Collect files that need to be synced
                                        var states = SaveGameManager.Instance.GetFileStates();
                                        BatchUpdateList updates = new BatchUpdateList();
                                        for (int i = 0; i < states.Count; i++) {
                                                  var state = states[i];
                                                  // The comparison uses the hash and playtime from the
                                                  // file state, while the entry below reads its values
                                                  // fresh from SaveGameManager.
                                                  if (isOutdatedOnServer(state.FileId, state.Hash, state.Playtime)) {
                                                            // Needs update
                                                            BatchUpdateEntry entry = new BatchUpdateEntry();
                                                            entry.fileId = state.FileId;
                                                            entry.data = SaveGameManager.Instance.GetFileData(state.FileId);
                                                            entry.hash = SaveGameManager.Instance.GetFileHash(state.FileId);
                                                            entry.playtime = SaveGameManager.Instance.GetFilePlaytime(state.FileId);
                                                            entry.meta = string.Empty;
                                                            var fileObject = SaveGameManager.Instance.GetFileObject(state.FileId);
                                                            // Meta is flattened to alternating keys and values
                                                            // joined by commas. Example: {a:1, b:2} becomes
                                                            // "a,1,b,2"; null meta leaves an empty string.
                                                            var metaValues = fileObject.GetMeta();
                                                            if (metaValues != null) {
                                                                      var serilizedMeta = new StringBuilder();
                                                                      var count = 0;
                                                                      foreach (KeyValuePair<string, string> entryMeta in metaValues) {
                                                                                if (count > 0) {
                                                                                          serilizedMeta.Append(",");
                                                                                }
                                                                                serilizedMeta.Append(entryMeta.Key + "," + entryMeta.Value);
                                                                                count++;
                                                                      }
                                                                      entry.meta = serilizedMeta.ToString();
                                                            }
                                                            updates.updates.Add(entry);
                                                  }
                                        }

                                        // Send
                                        if (updates.updates.Count > 0) {
                                                  // Form fields for the signed body: action,
                                                  // sessionId, app version and the JSON batch.
                                                  Dictionary<string, string> postParams = new Dictionary<string, string>();
                                                  postParams.Add("action", "batchUpdate");
                                                  postParams.Add("sessionId", MicroFireUserService.Instance.SessionId);
                                                  postParams.Add("version", UnityEngine.Application.version);
                                                  postParams.Add("batch", JsonUtility.ToJson(updates));
                                                  // The body is signed with API_KEY and sent with
                                                  // QueueRawRequest rather than QueueRequest.
                                                  var bodySigned = aldetor.admintool.AdminHelper.GetSignedBody(API_KEY, postParams);
                                                  // Set before queueing, so a tick that runs before
                                                  // the response cannot build a second batch.
                                                  pushRequestActive = true;
                                                  MicroFireService.Instance.QueueRawRequest("/v2/savegame", bodySigned, onBatchUpdateResponse);
                                        }

                                        return true;
                              }
                              return false;
                    }

                    /// <summary>
                    /// Only a 200 moves lastSyncPush, so a failed push is retried on the next tick
                    /// without waiting 60 seconds. A 401 invalidates the session.
                    /// </summary>
                    private void onBatchUpdateResponse(int _status, string _text) {
                              pushRequestActive = false;
                              if (_status == 401) {
                                        MicroFireUserService.Instance.InvalidateSession();
                              } else if (_status == 200) {
                                        var json = JsonUtility.FromJson<BatchUpdateResponse>(_text);
                                        for (int i = 0; i < json.updatedFiles.Count; i++) {
                                                  var entry = json.updatedFiles[i];
                                                  // Only the files listed by the server are marked in
                                                  // step; any others stay outdated and are sent again.
                                                  updateServerState(entry.fileId, entry.hash, entry.playtime);
                                        }
                                        lastSyncPush = DateTime.UtcNow;
                              }
                              // Runs after any status. Its return value is ignored here, so a push
                              // that fails the gate is not queued again.
                              if (priorityPushQueued) {
                                        priorityPushQueued = false;
                                        syncFilesToServer(true);
                              }
                    }

                    /// <summary>
                    /// Pushes at once, bypassing the throttle. If the gate blocks, a single retry
                    /// is deferred to the end of the current push, and repeated calls still give
                    /// one retry.
                    /// </summary>
                    public void NotifyPriotiyPush() {
                              if (!syncFilesToServer(true)) {
                                        priorityPushQueued = true;
                              }
                    }

                    #region Overwrite Handling

                    /// <summary>
                    /// Raised on every summary that finds a newer server file, even while
                    /// hasNewerCloudSaveState is already set.
                    /// </summary>
                    public event Action NewerCloudSaveGameStateDetected;
                    /// <summary>
                    /// While true, syncFilesToServer refuses to push. Only ClearConflict resets it.
                    /// </summary>
                    private bool hasNewerCloudSaveState;

                    public bool HasNewerCloudSaveState {
                              get {
                                        return hasNewerCloudSaveState;
                              }
                    }

                    /// <summary>
                    /// Checks every local file without stopping early. The flag is only ever set
                    /// here; a clean summary does not clear it.
                    /// </summary>
                    private void checkIfServerStateIsNewer() {
                              var states = SaveGameManager.Instance.GetFileStates();
                              bool hasNewer = false;
                              for (int i = 0; i < states.Count; i++) {
                                        var state = states[i];
                                        if (isNewerOnServer(state.FileId, state.Hash, state.Playtime)) {
                                                  hasNewer = true;
                                        }
                              }
                              if (hasNewer) {
                                        hasNewerCloudSaveState = true;
                                        if (NewerCloudSaveGameStateDetected != null) {
                                                  NewerCloudSaveGameStateDetected();
                                        }
                              }
                    }

                    /// <summary>
                    /// Lets pushes resume; the next summary raises the conflict again if the server
                    /// is still newer.
                    /// </summary>
                    public void ClearConflict() {
                              hasNewerCloudSaveState = false;
                    }

                    #endregion Overwrite Handling

                    #region Pull Handling

                    // Save game summary
                    [Serializable]
                    public class SaveGameSummaryEntry {
                              /// <summary>
                              /// Field names must match the JSON keys, because JsonUtility maps
                              /// them by name.
                              /// </summary>
                              public string fileId;
                              public string hash;
                              public long playtime;
                              public string gameVersion;
                    }

                    /// <summary>
                    /// This nested non-generic class is what the meta lists use; the generic
                    /// KeyValuePair&lt;string, string&gt; loops in this class still resolve to the
                    /// System.Collections.Generic struct.
                    /// </summary>
                    [Serializable]
                    public class KeyValuePair {
                              public string key;
                              public string value;
                    }

                    [Serializable]
                    public class SaveGameSummaryResponse {
                              /// <summary>
                              /// Initialized to empty lists, so the loops in the response handlers
                              /// do not dereference null when the server omits a list.
                              /// </summary>
                              public List<SaveGameSummaryEntry> savedFiles = new List<SaveGameSummaryEntry>();
                              public List<KeyValuePair> meta = new List<KeyValuePair>();
                    }

                    // Save game data
                    [Serializable]
                    public class SaveGameDataResponse {
                              public string fileId;
                              public long playtime;
                              public string data;
                    }

                    /// <summary>
                    /// Counts pull requests still awaiting a response; SyncPull adds one per file,
                    /// and onFileRetrieved subtracts one for every status.
                    /// </summary>
                    private int pendingFileRequests;

                    public event Action<float> PullProgressUpdated;
                    public event Action<bool> PullCompleted;

                    /// <summary>
                    /// A call while requests are pending reports PullCompleted(false) and starts
                    /// nothing. With no local file states no request is sent, and PullCompleted
                    /// does not fire.
                    /// </summary>
                    public void SyncPull(bool _useFacebook) {
                              if (pendingFileRequests > 0) {
                                        // Double request!
                                        if (PullCompleted != null) {
                                                  PullCompleted(false);
                                        }
                                        return;
                              }
                              // Clears the previous pull's results, so the success check sees only
                              // this round.
                              pullResponses.Clear();
                              var states = SaveGameManager.Instance.GetFileStates();
                              for (int i = 0; i < states.Count; i++) {
                                        var state = states[i];
                                        pullResponses.Add(state.FileId, null);
                                        var url = "/v2/savegame?fileId=" + state.FileId + "&";
                                        // Authenticates each file request with either the fbToken
                                        // from FacebookManager or the current session id.
                                        if (_useFacebook) {
                                                  url += "fbToken=" + FacebookManager.Instance.AccessToken;
                                        } else {
                                                  url += "sessionId=" + MicroFireUserService.Instance.SessionId;
                                        }
                                        pendingFileRequests++;
                                        MicroFireService.Instance.QueueRequest(url, null, onFileRetrieved);
                              }
                    }

                    /// <summary>
                    /// A non-200 response leaves its entry null, which later makes the whole pull
                    /// fail. A 401 also invalidates the session.
                    /// </summary>
                    private void onFileRetrieved(int _status, string _text) {
                              if (_status == 401) {
                                        MicroFireUserService.Instance.InvalidateSession();
                              }
                              if (_status == 200) {
                                        var response = JsonUtility.FromJson<RetriveFileResponse>(_text);
                                        // A file id the pull did not request is added as a new
                                        // entry, which also raises the Count used for progress.
                                        if (pullResponses.ContainsKey(response.fileId)) {
                                                  pullResponses[response.fileId] = response;
                                        } else {
                                                  pullResponses.Add(response.fileId, response);
                                        }
                              }

                              pendingFileRequests--;
                              // Fraction of requests answered. Example: with 3 files, after the
                              // first response pending is 2, so progress is 1 - 2/3 ≈ 0.33; after
                              // the last it is 1.
                              float progress = (1.0f - ((float)pendingFileRequests / (float)pullResponses.Count));
                              if (PullProgressUpdated != null) {
                                        PullProgressUpdated(progress);
                              }

                              if (pendingFileRequests == 0) {
                                        // Check for success
                                        var readOnly = false;
                                        // A single missing or failed file cancels the restore, so
                                        // local saves are overwritten all together or not at all.
                                        foreach (KeyValuePair<string, RetriveFileResponse> entry in pullResponses) {
                                                  if (entry.Value == null) {
                                                            readOnly = true;
                                                            break;
                                                  }
                                        }

                                        // Store results
                                        if (!readOnly) {
                                                  // Apply restored files
                                                  foreach (KeyValuePair<string, RetriveFileResponse> entry in pullResponses) {
                                                            // Null data is passed through as a null overwrite;
                                                            // otherwise the data is base64-decoded into bytes.
                                                            if (entry.Value.data == null) {
                                                                      SaveGameManager.Instance.OverwriteSaveGame(entry.Value.fileId, null, entry.Value.playtime);
                                                            } else {
                                                                      var data = Convert.FromBase64String(entry.Value.data);
                                                                      SaveGameManager.Instance.OverwriteSaveGame(entry.Value.fileId, data, entry.Value.playtime);
                                                            }
                                                  }
                                        }

                                        // Notify
                                        if (PullCompleted != null) {
                                                  // Reports true only when every file was applied.
                                                  PullCompleted(!readOnly);
                                        }
                              }
                    }

                    /// <summary>
                    /// Hands the callback an empty dictionary when not logged in with
                    /// FacebookManager or when the status is not 200; otherwise it receives the
                    /// summary meta, where a later duplicate key wins.
                    /// </summary>
                    public void GetSavegameMeta(Action<Dictionary<string, string>> _callback) {
                              if (FacebookManager.Instance.IsLoggedIn) {
                                        MicroFireService.Instance.QueueRequest(
                                                  "/v2/savegame?fbToken=" + FacebookManager.Instance.AccessToken, null, (int _status, string _text) => {
                                                            if (_status == 200) {
                                                                      var response = JsonUtility.FromJson<SaveGameSummaryResponse>(_text);
                                                                      var metaResult = new Dictionary<string, string>();
                                                                      for (int i = 0; i < response.meta.Count; i++) {
                                                                                var entry = response.meta[i];
                                                                                if (metaResult.ContainsKey(entry.key)) {
                                                                                          metaResult[entry.key] = entry.value;
                                                                                } else {
                                                                                          metaResult.Add(entry.key, entry.value);
                                                                                }
                                                                      }
                                                                      _callback(metaResult);
                                                            } else {
                                                                      _callback(new Dictionary<string, string>());
                                                            }
                                                  });
                              } else {
                                        // Empty response
                                        _callback(new Dictionary<string, string>());
                              }
                    }

                    #endregion Pull Handling

                    /// <summary>
                    /// Cached server-side view of one file, used only for the hash and playtime
                    /// comparisons.
                    /// </summary>
                    private class ServerFileState {
                              public long Playtime;
                              public string Hash;
                    }

                    /// <summary>
                    /// One file in a batch push. JsonUtility serializes it into the batch form
                    /// field.
                    /// </summary>
                    [Serializable]
                    public class BatchUpdateEntry {
                              public string fileId;
                              public string hash;
                              public long playtime;
                              public string data;
                              /// <summary>
                              /// Defaults to empty so files without meta still send a string.
                              /// </summary>
                              public string meta = string.Empty;
                    }

                    [Serializable]
                    public class BatchUpdateList {
                              public List<BatchUpdateEntry> updates = new List<BatchUpdateEntry>();
                    }

                    /// <summary>
                    /// Hash and playtime the server accepted for one pushed file; they are copied
                    /// into serverStateCache.
                    /// </summary>
                    [Serializable]
                    public class BatchUpdateResponseEntry {
                              public string fileId;
                              public string hash;
                              public long playtime;
                    }

                    [Serializable]
                    public class BatchUpdateResponse {
                              public List<BatchUpdateResponseEntry> updatedFiles = new List<BatchUpdateResponseEntry>();
                    }

                    [Serializable]
                    public class RetriveFileResponse {
                              /// <summary>
                              /// data holds base64 text, or null, which onFileRetrieved passes on
                              /// as a null overwrite.
                              /// </summary>
                              public string fileId;
                              public string data;
                              public string hash;
                              public long playtime;
                    }
          }
}
