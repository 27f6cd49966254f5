using UnityEngine;
using System;

using aldetor.savegame;
using aldetor.config;

namespace aldetor
{
    /// <summary>
    /// Singleton that holds the player settings in memory and stores them through SaveGameManager
    /// as SaveData_v04. Older saved layouts are converted when loaded.
    /// </summary>
    public class SettingsManager : ISaveGameDataManager
    {
        [Serializable]
        public class SaveData_v01 : ISaveGameData
        {
            public bool PaueGameInMenu;
            public bool DisableDamageNumbers;
            public bool RegisteredForNotifications;
            public bool DisableNotifications;

            public override int Version
            {
                get
                {
                    return 1;
                }
            }

            /// <summary>
            /// v01 is the oldest layout, so it passes no earlier converter. Each later version
            /// passes the previous version's Convert, which chains v01 through v04.
            /// </summary>
            public static SaveData_v01 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }

        [Serializable]
        public class SaveData_v02 : ISaveGameData
        {
            public bool PaueGameInMenu;
            public bool DisableDamageNumbers;
            public bool RegisteredForNotifications;
            public bool DisableNotifications;
            public float SFXVolume;
            public float MusicVolume;
            public string BackgroundMusic;

            public override int Version
            {
                get
                {
                    return 2;
                }
            }

            public static SaveData_v02 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
            }
        }

        [Serializable]
        public class SaveData_v03 : ISaveGameData
        {
            public bool PaueGameInMenu;
            public bool DisableDamageNumbers;
            public bool RegisteredForNotifications;
            public bool DisableNotifications;
            public float SFXVolume;
            public float MusicVolume;
            public string BackgroundMusic;
            public bool PreventSleepMode;

            public override int Version
            {
                get
                {
                    return 3;
                }
            }

            public static SaveData_v03 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
            }
        }

        /// <summary>
        /// To add a version, declare a new class with the fields, pass SaveData_v04.Convert as its
        /// previous converter, and switch ConvertSaveGame and saveState to the new class.
        /// </summary>
        [Serializable]
        public class SaveData_v04 : SaveGameDataV3
        {
            public bool PaueGameInMenu;
            public bool DisableDamageNumbers;
            public bool RegisteredForNotifications;
            public bool DisableNotifications;
            public float SFXVolume = 0.8f;
            public float MusicVolume = 0.8f;
            public string BackgroundMusic;
            public bool PreventSleepMode;

            public override int Version
            {
                get
                {
                    return 4;
                }
            }

            public static SaveData_v04 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
            }
        }

        static SettingsManager instance;

        /// <summary>
        /// Private so that Instance is the only way to get the object. Construction loads the saved
        /// settings immediately.
        /// </summary>
        private SettingsManager()
        {
            restoreState();
        }

        /// <summary>
        /// Takes whatever settings object is stored and returns it in the current layout, going
        /// through the converter chain for older versions.
        /// </summary>
        public static SaveData_v04 ConvertSaveGame(object _obj)
        {
            return SaveData_v04.Convert(_obj);
        }

        #region Save Game Data Manager

        public bool supportsRefresh()
        {
            return true;
        }

        /// <summary>
        /// Reloads every restored field from the save game, which overwrites any in-memory change
        /// that has not been stored yet.
        /// </summary>
        public void RefreshData()
        {
            restoreState();
        }

        public void SaveData()
        {
            saveState();
        }

        #endregion

        /// <summary>
        /// The constructor calls restoreState, which assigns every field here. No field keeps
        /// its initializer.
        /// </summary>
        private bool pauseGameInMenu = true;
        private bool disableDamageNumbers;
        private bool registeredForNotifications;
        private bool disabledNotifications;
        private float sfxVolume = 0.7f;
        private float musicVolume = 0.7f;
        private string currentBackgroundMusic;
        private bool preventSleepMode;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static SettingsManager Instance
        {
            get
            {
                // Created on first access, and that access reads the save game, so
                // SaveGameManager.Instance must be ready by then.
                if (instance == null)
                {
                    instance = new SettingsManager();
                }

                return instance;
            }
        }

        #region Restore & Save

        /// <summary>
        /// Restores the state. 
        /// </summary>
        void restoreState()
        {
            // Fields are copied one by one. A setting added to SaveData_v04 must also be copied
            // here and in saveState, or it is lost on reload.
            var _saveGame = SaveGameManager.Instance.GetState(this);

            var _data = ConvertSaveGame(_saveGame);

            pauseGameInMenu = _data.PaueGameInMenu;
            disableDamageNumbers = _data.DisableDamageNumbers;
            registeredForNotifications = _data.RegisteredForNotifications;
            disabledNotifications = _data.DisableNotifications;

            sfxVolume = _data.SFXVolume;
            musicVolume = _data.MusicVolume;
            currentBackgroundMusic = _data.BackgroundMusic;
            preventSleepMode = _data.PreventSleepMode;
        }

        /// <summary>
        /// Saves the state.
        /// </summary>
        void saveState()
        {
            // Always writes the newest layout, so the older versions are only used to read
            // existing saves.
            var _data = new SaveData_v04();

            _data.DisableDamageNumbers = disableDamageNumbers;
            _data.PaueGameInMenu = pauseGameInMenu;
            _data.RegisteredForNotifications = registeredForNotifications;
            _data.DisableNotifications = disabledNotifications;

            _data.MusicVolume = musicVolume;
            _data.SFXVolume = sfxVolume;
            _data.BackgroundMusic = currentBackgroundMusic;
            _data.PreventSleepMode = preventSleepMode;

            SaveGameManager.Instance.StoreSaveGame(this, _data, GameContext.Instance.Playtime);
        }

        #endregion

        #region Volume Settings

        /// <summary>
        /// Gets or sets the sF x volume.
        /// </summary>
        /// <value>The sF x volume.</value>
        public float SFXVolume
        {
            get
            {
                return sfxVolume;
            }

            set
            {
                sfxVolume = value;

                // Queues saveState under the Settings aspect with a delay of 5 instead of writing
                // at once. Every setter below makes the same call.
                SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Settings, saveState, 5f);
            }
        }

        /// <summary>
        /// Gets or sets the music volume.
        /// </summary>
        /// <value>The music volume.</value>
        public float MusicVolume
        {
            get
            {
                return musicVolume;
            }

            set
            {
                musicVolume = value;

                SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Settings, saveState, 5f);
            }
        }

        #endregion

        /// <summary>
        /// Gets the current background music id.
        /// </summary>
        /// <value>The current background music id.</value>
        public string CurrentBackgroundMusicId
        {
            get
            {
                return currentBackgroundMusic;
            }
        }

        /// <summary>
        /// Sets the background music.
        /// </summary>
        /// <param name="_music">Music.</param>
        public void SetBackgroundMusic(MusicTrackConfig _music)
        {
            // _music must not be null. Only its Id is kept, and CurrentBackgroundMusicId returns
            // that string.
            currentBackgroundMusic = _music.Id;

            SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Settings, saveState, 5f);
        }

        #region Accessors

        /// <summary>
        /// Gets a value indicating whether this <see cref="aldetor.SettingsManager"/> pause game in menu.
        /// </summary>
        /// <value><c>true</c> if pause game in menu; otherwise, <c>false</c>.</value>
        public static bool PauseGameInMenu
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="aldetor.SettingsManager"/> disable damage numbers.
        /// </summary>
        /// <value><c>true</c> if disable damage numbers; otherwise, <c>false</c>.</value>
        public static bool DisableDamageNumbers
        {
            get
            {
                return Instance.disableDamageNumbers;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="aldetor.SettingsManager"/> prevent sleep mode.
        /// </summary>
        /// <value><c>true</c> if prevent sleep mode; otherwise, <c>false</c>.</value>
        public static bool PreventSleepMode
        {
            get
            {
                return Instance.preventSleepMode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="aldetor.SettingsManager"/> registered for notifications.
        /// </summary>
        /// <value><c>true</c> if registered for notifications; otherwise, <c>false</c>.</value>
        public static bool RegisteredForNotifications
        {
            get
            {
                return Instance.registeredForNotifications;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="aldetor.SettingsManager"/> disabled notifications.
        /// </summary>
        /// <value><c>true</c> if disabled notifications; otherwise, <c>false</c>.</value>
        public static bool DisabledNotifications
        {
            get
            {
                return Instance.disabledNotifications;
            }
        }

        /// <summary>
        /// Sets the state of the pause game in menu.
        /// </summary>
        /// <param name="_val">If set to <c>true</c> set pause game in menu.</param>
        public void SetPauseGameInMenu(bool _val)
        {
            pauseGameInMenu = _val;

            SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Settings, saveState, 5f);
        }

        /// <summary>
        /// Sets the state of the disable damage numbers.
        /// </summary>
        /// <param name="_val">If set to <c>true</c> set disable damage numbers.</param>
        public void SetDisableDamageNumbers(bool _val)
        {
            disableDamageNumbers = _val;

            SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Settings, saveState, 5f);
        }

        /// <summary>
        /// Sets the state of the prevent sleep mode.
        /// </summary>
        /// <param name="_val">If set to <c>true</c> set prevent sleep mode.</param>
        public void SetPreventSleepMode(bool _val)
        {
            preventSleepMode = _val;

            SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Settings, saveState, 5f);
        }

        /// <summary>
        /// Sets the state of the registered for notifications.
        /// </summary>
        /// <param name="_val">If set to <c>true</c> set registered for notifications.</param>
        public void SetRegisteredForNotifications(bool _val)
        {
            registeredForNotifications = _val;

            SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Settings, saveState, 5f);
        }

        /// <summary>
        /// Sets the state of the disabled notifications.
        /// </summary>
        /// <param name="_val">If set to <c>true</c> set disabled notifications.</param>
        public void SetDisabledNotifications(bool _val)
        {
            disabledNotifications = _val;

            SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Settings, saveState, 5f);
        }

        #endregion
    }
}
