namespace aldetor.tracking
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using System.IO;

    /// <summary>
    /// Tracking manager.
    /// </summary>
    public class TrackingManager
    {
        /// <summary>
        /// The save game category of the tracking state.
        /// </summary>
        private const string CATEGORY = "TRA";

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static TrackingManager instance = null;

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>The singleton instance.</value>
        public static TrackingManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TrackingManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="aldetor.tracking.TrackingManager"/> class.
        /// 
        /// The contructor recovers the data from the previous session. 
        /// </summary>
        private TrackingManager()
        {
            // Construction reads the saved state and scans files, so the first access to Instance
            // does disk IO.
            restoreState();
        }

        /// <summary>
        /// The persisted state of the tracking manager.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : savegame.ISaveGameData
        {
            /// <summary>
            /// Gets the version.
            /// </summary>
            /// <value>The version.</value>
            public override int Version
            {
                get
                {
                    return 1;
                }
            }

            /// <summary>
            /// The active files.
            /// </summary>
            public System.Collections.Generic.List<string> files;

            /// <summary>
            /// Last confirmed sequence.
            /// </summary>
            public int lastAckSeq;
        }

        /// <summary>
        /// Saves the state.
        /// </summary>
        private void saveState()
        {
            SaveData_v01 data = new SaveData_v01();
            // The live files list is stored, not a copy, so the saved state reflects the list as
            // it is at this call.
            data.files = files;
            data.lastAckSeq = lastAckSeq;
            data.SetSaveGameTimestamp(DateTime.UtcNow);
            savegame.SaveGameUtil.SaveDataToFile(data, TrackingManager.CATEGORY);
        }

        /// <summary>
        /// Makes sure that we don't have bad files in our database.
        /// </summary>
        private void ensureFileConsistency()
        {
            bool save = false;

            if(files.Count > 0)
            {
                // The loop runs backwards so RemoveAt does not shift entries that are still to be
                // checked.
                for(int i = files.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        // Opening the file only checks that it can be read. Any failure drops the
                        // name from the list, so events in a file that cannot be read are no
                        // longer queued.
                        FileStream stream = File.OpenRead(Application.persistentDataPath + "/" + files[i]);
                        stream.Close();
                    }
                    catch(Exception)
                    {
                        files.RemoveAt(i);
                        save = true;
                    }
                }
            }

            // The state is saved only when a name was dropped.
            if(save)
            {
                saveState();
            }
        }

        /// <summary>
        /// Recaclulates all stuff that calls for a scan over files
        /// </summary>
        private void rebuildCachedData()
        {
            lastFielEntryCount = 0;
            sequenceNumber = 1;

            try
            {
                // Only the newest file is scanned because events are always appended to the last
                // file, so it holds the highest sequence numbers and the current entry count.
                if(files.Count > 0)
                {
                    string currentfile = files[files.Count - 1];
                    FileStream stream = File.OpenRead(Application.persistentDataPath + "/" + currentfile);
                    StreamReader reader = new StreamReader(stream);
                    string line = null;
                    int maxSeq = -1;

                    while((line = reader.ReadLine()) != null)
                    {
                        // Every line counts toward the 100-entry limit, including lines that do
                        // not parse.
                        ++lastFielEntryCount;

                        // Lines have the form "seq:json", as written by persistTrackingEvent. A
                        // colon at position 0 or missing means the line has no number.
                        int i = line.IndexOf(":");

                        if(i > 0)
                        {
                            int seq = 0;

                            if(int.TryParse(line.Substring(0, i), out seq))
                            {
                                if(seq >= sequenceNumber)
                                {
                                    sequenceNumber = seq + 1;
                                }

                                if(seq > maxSeq)
                                {
                                    maxSeq = seq;
                                }
                            }
                        }
                    }
                    
                    stream.Close();
                }
            }
            catch(Exception)
            {
            }

            // Numbers the server already acknowledged are never issued again. For example, after
            // an ack of 250 with no files left, counting restarts at 251, not 1.
            if(sequenceNumber <= lastAckSeq)
            {
                sequenceNumber = lastAckSeq + 1;
            }
        }

        /// <summary>
        /// Restores the state.
        /// </summary>
        private void restoreState()
        {
            object rawData = savegame.SaveGameUtil.LoadDataFromFile(TrackingManager.CATEGORY);
            savegame.ISaveGameData loadedData = rawData as savegame.ISaveGameData;

            // If there is no state or its version is not 1, files stays the empty initial list and
            // lastAckSeq stays 0.
            if(loadedData != null && loadedData.Version == 1)
            {
                SaveData_v01 data = rawData as SaveData_v01;

                if(data != null)
                {
                    files = data.files;
                    lastAckSeq = data.lastAckSeq;
                }
            }
            
            // Unreadable files are dropped first, so rebuildCachedData scans a last file that
            // exists.
            ensureFileConsistency();
            rebuildCachedData();
        }

        /// <summary>
        /// Called after knowing what has been received correctly.
        /// 
        /// This allows the server to get rid of duplicate events arriving over the network.
        /// </summary>
        /// <param name="_seq">The sequence number.</param>
        public void SetAckSequenceNumber(int _seq)
        {
            // The value is stored as given, even if it is lower than before. Acknowledged files
            // are deleted only on the next GetQueuedEvents call.
            lastAckSeq = _seq;
            saveState();
        }

        /// <summary>
        /// Sets the the a/b group.
        /// </summary>
        /// <remarks>
        /// Allows us to identifiy the segment of players who get the game with a changed balance.
        /// </remarks>
        /// <param name="_abGroup">The a b group.</param>
        public void SetABGroup(string _abGroup)
        {
            abGroup = _abGroup;
        }

        /// <summary>
        /// Sets the install version.
        /// </summary>
        /// <param name="_installVersion">Install version.</param>
        public void SetInstallVersion(string _installVersion)
        {
            // Null or empty input keeps the previous value, which starts as "N/A".
            if(_installVersion != null && !_installVersion.Equals(string.Empty))
            {
                installVersion = _installVersion;
            }
        }

        /// <summary>
        /// Sets the environment.
        /// </summary>
        /// <remarks>
        /// This is a great way to differentiate between game plays in a test
        /// environment and a live one.
        /// </remarks>
        /// <param name="_environment">Environment.</param>
        public void SetEnvironment(string _environment)
        {
            if(_environment != null && !_environment.Equals(string.Empty))
            {
                environment = _environment;
            }
        }

        /// <summary>
        /// Tracks the event.
        /// </summary>
        /// <param name="_event">The event's id.</param>
        /// <param name="_payload">The event's payload data.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public void TrackEvent<T>(string _event, T _payload) 
        {
            BasicTrackingEvent<T> trackingData = new BasicTrackingEvent<T>();
            trackingData.ev = _event;
            trackingData.env = environment;
            trackingData.ab = abGroup;

            if(string.IsNullOrEmpty(trackingData.ab)) 
            {
                // A missing group is sent as "-" rather than null or empty.
                trackingData.ab = "-";
            }

            // The current number is taken before it is incremented, so numbers start at 1 and
            // increase by one per event.
            trackingData.seq = sequenceNumber;

            DateTime unixEpoch = new DateTime(1970, 1, 1);
            // The cast truncates fractional seconds. For example, 12.9 seconds after the epoch
            // becomes 12.
            trackingData.ts = (int)DateTime.UtcNow.Subtract(unixEpoch).TotalSeconds;
            trackingData.v = Application.version;
            trackingData.iv = installVersion;
            trackingData.data = _payload;
            
            // On platforms other than Android and iOS, p stays unset.
            if(Application.platform == RuntimePlatform.Android)
            {
                trackingData.p = "android";
            }
            
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                trackingData.p = "ios";
            }

            // The increment happens even if the write below fails. A failed write therefore leaves
            // a gap in the numbers.
            sequenceNumber++;

            persistTrackingEvent<T>(trackingData);
        }

        /// <summary>
        /// Ensures the file name.
        /// 
        /// Files are only saved with 100 entries per file. Once the current file has reached
        /// 100 entries (see <see cref="TrackingManager.lastFielEntryCount"/>), or there is no file
        /// yet, a new file name is created.
        /// </summary>
        private void ensureFileName()
        {
            // At 100 entries per file, 250 events end up in three files holding 100, 100 and 50
            // lines.
            if(files.Count == 0 || lastFielEntryCount >= 100)
            {
                String filename = "TRA_" + System.Guid.NewGuid().ToString() + ".dat";
                files.Add(filename);
                lastFielEntryCount = 0;
                // The new name is saved before anything is written to it, so a later restore still
                // knows about the file.
                saveState();
            }
        }

        /// <summary>
        /// Persistst the tracking event.
        /// 
        /// The event is appended to the last file, a new file is created when that one is full.
        /// </summary>
        /// <param name="_event">The tracking event.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        private void persistTrackingEvent<T>(BasicTrackingEvent<T> _event)
        {
            ensureFileName();

            try
            {
                string currentfile = files[files.Count - 1];
                string json = JsonUtility.ToJson(_event);
                FileStream stream = File.Open(Application.persistentDataPath + "/" + currentfile, System.IO.FileMode.Append);
                StreamWriter writer = new StreamWriter(stream);
                // The sequence number prefix is what rebuildCachedData and GetQueuedEvents parse.
                // The same number also appears inside the JSON.
                writer.WriteLine(_event.seq + ":" + json);
                writer.Flush();
                stream.Close();
                // The entry is counted only after a successful write.
                lastFielEntryCount++;
            }
            catch(Exception)
            {
                // A failed write loses the event without any report.
                return;
            }
        }

        /// <summary>
        /// Gets a load of events queued for sending to the server.
        /// </summary>
        /// <returns>The list of events that can be sent to the server.</returns>
        /// <param name="_count">How many should we have?</param>
        public List<string> GetQueuedEvents(int _count)
        {
            // Nothing is marked as sent here. The same events are returned again until
            // SetAckSequenceNumber moves lastAckSeq past them.
            List<string> eventsFound = new List<string>();

            if(files.Count > 0)
            {
                List<string> fileScheduledForRemoval = new List<string>();
                // Files are read in list order, oldest first, so the returned events keep their
                // sequence order.
                for(int i = 0; i < files.Count; i++)
                {
                    string f = files[i];
                    FileStream stream = File.OpenRead(Application.persistentDataPath + "/" + f);
                    StreamReader reader = new StreamReader(stream);
                    string line = null;

                    // A file is removed only when none of its lines are above lastAckSeq. A file
                    // that yields any event is kept.
                    bool allEntriesProcessed = true;

                    while((line = reader.ReadLine()) != null)
                    {
                        int j = line.IndexOf(":");

                        if(j > 0)
                        {
                            int seq = 0;

                            if(int.TryParse(line.Substring(0, j), out seq))
                            {
                                if(seq > lastAckSeq && line.Length > j)
                                {
                                    // Only the JSON after the colon is returned. The sequence
                                    // number stays available inside the JSON itself.
                                    eventsFound.Add(line.Substring(j + 1));
                                    allEntriesProcessed = false;
                                    
                                    if(eventsFound.Count >= _count)
                                    {
                                        // Stopping partway leaves the file in place, because it
                                        // already yielded an event and so is not scheduled for
                                        // removal.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    stream.Close();

                    if(allEntriesProcessed)
                    {
                        fileScheduledForRemoval.Add(f);
                    }

                    if(eventsFound.Count >= _count)
                    {
                        break;
                    }
                }

                // Deletion happens after the scan so that removing names does not disturb the
                // index loop above.
                for(int i = 0; i < fileScheduledForRemoval.Count; i++)
                {
                    string f = fileScheduledForRemoval[i];
                    File.Delete(Application.persistentDataPath + "/" + f);
                    files.Remove(f);
                }

                // The state is saved on every call that has files, even when nothing was removed.
                saveState();
            }

            return eventsFound;
        }

        /// <summary>
        /// The installation version.
        /// </summary>
        private string installVersion = "N/A";

        /// <summary>
        /// The environment.
        /// </summary>
        private string environment = "N/A";

        /// <summary>
        /// A/B test group info.
        /// </summary>
        private string abGroup;

        /// <summary>
        /// The list of files still available.
        /// </summary>
        private List<string> files = new List<string>();

        /// <summary>
        /// The active sequence number for all tracking events.
        /// </summary>
        /// <remarks>
        /// We're using this on the server side to make sure we don't accidentally
        /// register an event twice.
        /// </remarks>
        private int sequenceNumber = 1;

        /// <summary>
        /// Keeps the number of entries in the file.
        /// 
        /// We're always using the last file produced to add more data to it.
        /// This is about making sure that we know when we need a new file to be added.
        /// </summary>
        private int lastFielEntryCount = 0;
        
        /// <summary>
        /// The last sequence number that the server acknowledged as received.
        /// </summary>
        private int lastAckSeq = 0;
    }
}
