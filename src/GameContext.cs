/*
 * Keeps account-level state in a lazily created singleton and persists it through SaveGameManager.
 * That state covers suspend time, A/B group, MicroFire credentials, install version, beta flag,
 * rating-popup state, playtime and ascension sector. The constructor restores the state,
 * converting whatever save version is stored up to SaveData_v08, and registers saveState to run on
 * suspend. Most setters save immediately. Playtime only grows once Initialize has hooked the
 * realtime callback. The pending idle reward lives only in memory.
 */
using UnityEngine;
using System;
using aldetor.savegame;
using aldetor.util;
using aldetor.ui;

namespace aldetor {
	public class GameContext : ISaveGameDataManager {
		/// <summary>
		/// Created on first access of Instance, which also triggers the restore and the first save.
		/// </summary>
		private static GameContext instance = null;

		private bool initialized = false;
		private bool isBeta = false;
		private bool isNewInstall = false;
		/// <summary>
		/// Null after restoring means no earlier install wrote a save, which restoreState treats as
		/// a new install.
		/// </summary>
		private string installVersion;
		private string abGroup;
		private string microFireUser;
		private string microFirePassword;
		private int ratingPopupShownCount = 0;
		private bool ratingPopupAnswered = false;
		private DateTime ratingPopupTime;
		private bool pendingIdleReward = false;
		private CheatPreventingTimestamp idleSuspendTime = new CheatPreventingTimestamp();
		private long playtime;
		/// <summary>
		/// Sub-second remainder carried between realtime updates; whole seconds move into playtime.
		/// </summary>
		private float elapsedTime;

		/// <summary>
		/// -1 means no ascension sector. HasAscensionSectorSet requires a value above 0, so 0 also
		/// counts as unset.
		/// </summary>
		private int ascensionSector = -1;

		private GameContext() {
			restoreState();
			SaveGameManager.Instance.AddSuspendCallback(saveState);
		}

		public static GameContext Instance {
			get {
				if (instance == null) {
					instance = new GameContext();
				}
				return instance;
			}
		}

		/// <summary>
		/// Delegates to SaveData_v08.Convert, which hands SaveGameUtil the v07 converter as its
		/// fallback; each older version chains back the same way down to v01.
		/// </summary>
		public static SaveData_v08 ConvertSaveGame(object _obj) {
			return SaveData_v08.Convert(_obj);
		}

		/// <summary>
		/// Also writes the converted state straight back, so a save stored in an older format is
		/// replaced by the v08 layout. A first install additionally gets the current application
		/// version and an assigned A/B group.
		/// </summary>
		private void restoreState() {
			SaveGameDataV3 gameData = SaveGameManager.Instance.GetState(this);
			SaveData_v08 saveGame = ConvertSaveGame(gameData);
			this.idleSuspendTime = new CheatPreventingTimestamp(saveGame.SuspendTime);
			this.abGroup = saveGame.AbGroup;
			this.microFireUser = saveGame.MicroFireUser;
			this.microFirePassword = saveGame.MicroFirePassword;
			this.installVersion = saveGame.InstallVersion;

			this.isBeta = saveGame.IsBeta;

			this.ratingPopupShownCount = saveGame.RatingPopupShownCount;
			this.ratingPopupAnswered = saveGame.RatingPopupAnswered;
			this.ratingPopupTime = saveGame.RatingPoupTime;

			this.playtime = saveGame.Playtime;
			this.ascensionSector = saveGame.AscensionSector;

			if (this.installVersion == null) {
				this.isNewInstall = true;
				this.installVersion = Application.version;
				this.abGroup = ABGroupManager.AssignABGroup();
			}

			saveState(); // save an update version of the game
			// Lifts the in-memory counter to the highest playtime SaveGameManager knows, so
			// incElapsedTime adds seconds on top of it; the save just written already used this
			// maximum through the Playtime property.
			playtime = Math.Max(playtime, SaveGameManager.Instance.HighestPlayTime);
		}

		/// <summary>
		/// Always writes the newest format; pendingIdleReward and AbGroupAssigned are left at their
		/// defaults.
		/// </summary>
		private SaveGameDataV3 getSaveGame() {
			return new SaveData_v08() {
				SuspendTime = this.idleSuspendTime.GetTimestamp(),
				AbGroup = this.abGroup,
				MicroFireUser = this.microFireUser,
				MicroFirePassword = this.microFirePassword,
				InstallVersion = this.installVersion,
				IsBeta = this.isBeta,
				RatingPopupShownCount = this.ratingPopupShownCount,
				RatingPoupTime = this.ratingPopupTime,
				RatingPopupAnswered = this.ratingPopupAnswered,
				Playtime = this.Playtime,
				AscensionSector = this.ascensionSector
			};
		}

		private void saveState() {
			SaveGameDataV3 gameData = getSaveGame();
			SaveGameManager.Instance.StoreSaveGame(this, gameData, Playtime);
		}

		/// <summary>
		/// Returning true lets SaveGameManager request RefreshData. Each refresh reruns
		/// restoreState, which writes the save back again and can flag a new install.
		/// </summary>
		public bool supportsRefresh() {
			return true;
		}

		public void RefreshData() {
			restoreState();
		}

		public void SaveData() {
			saveState();
		}

		public CheatPreventingTimestamp IdleSuspendtime { get { return this.idleSuspendTime; } }
		/// <summary>
		/// Stamps the current time into the timestamp and persists it immediately.
		/// </summary>
		public void UpdateSuspendTime() {
			idleSuspendTime.UpdateTimeStamp();
			saveState();
		}

		public void SetAscensionSector(int _sector) {
			ascensionSector = _sector;
			saveState();
		}

		public void ClearAscensionSector() {
			ascensionSector = -1;
			saveState();
		}

		public bool HasAscensionSectorSet { get { return ascensionSector > 0; } }
		public int AscensionSector { get { return ascensionSector; } }
		public bool IsBeta { get { return isBeta; } }
		public bool IsNewInstall { get { return isNewInstall; } }
		public string InstallVersion { get { return installVersion; } }
		public string ABGroup { get { return abGroup; } }

		public string MifroFireUser {
			get { return microFireUser; }
		}

		public string MicroFirePassword {
			get { return microFirePassword; }
		}

		/// <summary>
		/// Only the user name is checked: a null or empty user means no credentials, whatever the
		/// password holds.
		/// </summary>
		public bool HasMicroFireCredentials {
			get { return microFireUser != null && !microFireUser.Equals(String.Empty); }
		}

		public void SetMicroFireCredentials(string _user, string _password) {
			microFireUser = _user;
			microFirePassword = _password;
			saveState();
		}

		public int RatingPopupShownCount { get { return ratingPopupShownCount; } }

		/// <summary>
		/// Never again after an answer; always on the first showing. Otherwise it waits 12 hours
		/// (43200 s) after the last result: shown 5 hours ago gives 18000 s, which is too soon.
		/// Both this property and SetRatingPopupResult use UTC.
		/// </summary>
		public bool ShouldShowRatingPopup {
			get {
				if (ratingPopupAnswered) return false;
				if (ratingPopupShownCount == 0) return true;
				double secondsPast = (DateTime.UtcNow.Subtract(ratingPopupTime)).TotalSeconds;
				if (secondsPast >= 12.0 * 60.0 * 60.0) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// A NoAnswer result still counts as a showing and restarts the 12-hour wait; any other
		/// result stops future popups.
		/// </summary>
		public void SetRatingPopupResult(RatingPopupScreen.RatingResult _result) {
			ratingPopupTime = DateTime.UtcNow;
			ratingPopupShownCount++;
			if (_result != RatingPopupScreen.RatingResult.NoAnswer) {
				ratingPopupAnswered = true;
			}
			saveState();
		}

		/// <summary>
		/// Not part of the save data, so it resets to false on every launch.
		/// </summary>
		public bool PendingIdleReward {
			get { return pendingIdleReward; }
		}
		public void SetPendingIdleReward() {
			pendingIdleReward = true;
		}
		public void ClearPendingIdleReward() {
			pendingIdleReward = false;
		}

		/// <summary>
		/// The larger of the local counter and SaveGameManager's highest recorded playtime.
		/// </summary>
		public long Playtime {
			get {
				return Math.Max(playtime, SaveGameManager.Instance.HighestPlayTime);
			}
		}

		/// <summary>
		/// Example: remainder 0.7 plus a 0.6 s update gives 1.3, so 1 second goes into playtime and
		/// 0.3 is kept.
		/// </summary>
		private void incElapsedTime(float _dt) {
			elapsedTime += _dt;
			if (elapsedTime >= 1.0f) {
				double dtInSec = System.Math.Truncate(elapsedTime);
				playtime += (long)dtInSec;
				elapsedTime -= (float)dtInSec;
			}
		}

		/// <summary>
		/// Guarded so repeated calls register the realtime callback only once.
		/// </summary>
		public void Initialize() {
			if (!initialized) {
				initialized = true;
				TimeManager.Instance.AddRealtimeCallback(realtimeUpdate);
			}
		}

		private void realtimeUpdate(float _dt) {
			incElapsedTime(_dt);
		}

		#region savegame
		/// <summary>
		/// Each save class repeats the previous version's fields and adds new ones; its Convert
		/// passes the previous version's converter to SaveGameUtil.
		/// </summary>
		[Serializable]
		public class SaveData_v01 : ISaveGameData {
			public DateTime SuspendTime;
			public bool pendingIdleReward = false;

			public override int Version { get { return 1; } }
			public static SaveData_v01 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj);
			}
		}

		[Serializable]
		public class SaveData_v02 : ISaveGameData {
			public DateTime SuspendTime;
			public bool pendingIdleReward = false;
			public bool AbGroupAssigned = false;
			public string AbGroup;

			public override int Version { get { return 02; } }
			public static SaveData_v02 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
			}
		}

		[Serializable]
		public class SaveData_v03 : ISaveGameData {
			public DateTime SuspendTime;
			public bool pendingIdleReward = false;
			public bool AbGroupAssigned = false;
			public string AbGroup;
			public string MicroFireUser;
			public string MicroFirePassword;

			public override int Version { get { return 03; } }
			public static SaveData_v03 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
			}
		}

		[Serializable]
		public class SaveData_v04 : ISaveGameData {
			public DateTime SuspendTime;
			public bool pendingIdleReward = false;
			public bool AbGroupAssigned = false;
			public string AbGroup;
			public string MicroFireUser;
			public string MicroFirePassword;
			public string InstallVersion;

			public bool IsBeta = false;

			public override int Version { get { return 04; } }
			public static SaveData_v04 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
			}
		}

		[Serializable]
		public class SaveData_v05 : ISaveGameData {
			public DateTime SuspendTime;
			public bool pendingIdleReward = false;
			public bool AbGroupAssigned = false;
			public string AbGroup;
			public string MicroFireUser;
			public string MicroFirePassword;
			public string InstallVersion;

			public bool IsBeta = false;
			public int RatingPopupShownCount = 0;
			public bool RatingPopupAnswered = false;
			public DateTime RatingPoupTime;

			public override int Version { get { return 05; } }
			public static SaveData_v05 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v05>(_obj, SaveData_v04.Convert);
			}
		}

		[Serializable]
		public class SaveData_v06 : ISaveGameDataV2 {
			public DateTime SuspendTime;
			public bool pendingIdleReward = false;
			public bool AbGroupAssigned = false;
			public string AbGroup;
			public string MicroFireUser;
			public string MicroFirePassword;
			public string InstallVersion;

			public bool IsBeta = false;
			public int RatingPopupShownCount = 0;
			public bool RatingPopupAnswered = false;
			public DateTime RatingPoupTime;
			public long Playtime;

			public override int Version { get { return 06; } }
			public static SaveData_v06 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v06>(_obj, SaveData_v05.Convert);
			}
		}

		[Serializable]
		public class SaveData_v07 : ISaveGameDataV2 {
			public DateTime SuspendTime;
			public bool pendingIdleReward = false;
			public bool AbGroupAssigned = false;
			public string AbGroup;
			public string MicroFireUser;
			public string MicroFirePassword;
			public string InstallVersion;

			public bool IsBeta = false;
			public int RatingPopupShownCount = 0;
			public bool RatingPopupAnswered = false;
			public DateTime RatingPoupTime;
			public long Playtime;

			/// <summary>
			/// Defaults to -1, the same "none" value GameContext uses.
			/// </summary>
			public int AscensionSector = -1;

			public override int Version { get { return 07; } }
			public static SaveData_v07 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v07>(_obj, SaveData_v06.Convert);
			}
		}

		[Serializable]
		public class SaveData_v08 : SaveGameDataV3 {
			public DateTime SuspendTime;
			public bool pendingIdleReward = false;
			public bool AbGroupAssigned = false;
			public string AbGroup;
			public string MicroFireUser;
			public string MicroFirePassword;
			public string InstallVersion;

			public bool IsBeta = false;
			public int RatingPopupShownCount = 0;
			public bool RatingPopupAnswered = false;
			public DateTime RatingPoupTime;
			public long Playtime;

			public int AscensionSector = -1;

			public override int Version { get { return 08; } }
			public static SaveData_v08 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v08>(_obj, SaveData_v07.Convert);
			}
		}



		#endregion
	}
}
