/*
 * Tracks the player's sector progress: current sector, highest sector reached, ascension count and
 * enemies killed in the current sector. It saves this through SaveGameManager as a versioned
 * record. A lazily created singleton restores the record on first access, looks up the sector's
 * enemy quota from SectorBalancing, and registers SaveState to run when the save manager suspends.
 * Sector advances can be queued as transactions that travel with the save; they run when the
 * returned action is invoked, or together through ProcessAllPendingTransactions. Listeners learn
 * of sector, progress and boss-state changes through the events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.balancing;
using aldetor.savegame;

namespace aldetor {

	public class GameProgressManager : ISaveGameDataManager {
		private static GameProgressManager instance;

		private int currentSector = 1;

		/// <summary>
		/// Holds the record only as of the last Ascend or restore; the HighestSector property folds
		/// in the current sector.
		/// </summary>
		private int highestSector = 1;

		private int ascensions = 0;

		private bool lastBossFailed = false;

		private int premiumBossRetryCount = 0;

		private bool bossFightInProgress = false;

		/// <summary>
		/// Keyed by a GUID string; restoreState replaces this with the restored dictionary, so
		/// queued commands not yet processed are written back on every save.
		/// </summary>
		private Dictionary<string, TransactionCmd_v01> transactions = new Dictionary<string, TransactionCmd_v01>();
		
		[Serializable]
		public class SaveData_v01 : ISaveGameData {
			/// <summary>
			/// Each SaveData version's Convert passes the previous version's Convert as the second
			/// argument to SaveGameUtil.ConvertSaveGame, chaining v05 back through v04, v03 and v02
			/// to v01, which passes null and ends the chain.
			/// </summary>
			public int Sector = 1;
			public int KilledEnemies;

			public override int Version {
				get {
					return 1;
				}
			}

			public static SaveData_v01 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
			}
		}

		[Serializable]
		public class SaveData_v02 : ISaveGameData {
			public int Sector = 1;
			public int HighestSector = 1;
			public int KilledEnemies;
			public int Ascensions;

			public override int Version {
				get { return 2; }
			}

			public static SaveData_v02 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
			}
		}

		[Serializable]
		public class SaveData_v03 : ISaveGameData {
			public int Sector = 1;
			public int HighestSector = 1;
			public int KilledEnemies;
			public int Ascensions;
			public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();

			public override int Version {
				get { return 3; }
			}

			public static SaveData_v03 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
			}
		}

		[Serializable]
		public class SaveData_v04 : ISaveGameDataV2 {
			public int Sector = 1;
			public int HighestSector = 1;
			public int KilledEnemies;
			public int Ascensions;
			public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();

			public override int Version {
				get { return 4; }
			}

			public static SaveData_v04 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
			}

			public override Dictionary<string, string> GetMeta() {
				var _data = new Dictionary<string, string>();

				// The ascension count is published under the key "Dimension".
				_data.Add("Dimension", Ascensions.ToString());
				_data.Add("HighestSector", HighestSector.ToString());
				_data.Add("Sector", Sector.ToString());

				return _data;
			}
		}

		[Serializable]
		public class SaveData_v05 : SaveGameDataV3 {
			public int Sector = 1;
			public int HighestSector = 1;
			public int KilledEnemies;
			public int Ascensions;
			public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();

			public override int Version {
				get { return 5; }
			}

			public static SaveData_v05 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v05>(_obj, SaveData_v04.Convert);
			}

			public override Dictionary<string, string> GetMeta() {
				var _data = new Dictionary<string, string>();

				_data.Add("Dimension", Ascensions.ToString());
				_data.Add("HighestSector", HighestSector.ToString());
				_data.Add("Sector", Sector.ToString());

				return _data;
			}
		}

		public enum TransactionCmdType {
			IncSector
		}

		[Serializable]
		public class TransactionCmd_v01 {
			public TransactionCmdType Type;
		}

		/**
		 * Internal
		 */
		private GameProgressManager() {
			// restoreState must come first, because the quota depends on the restored sector and
			// the boss check below needs both the kill count and the quota.
			restoreState();
			calculateSectorData();

			if(killedEnemiesInSector >= EnemiesInSector) {
				lastBossFailed = true;
			}

			// Registers SaveState with SaveGameManager so progress is written when it suspends.
			SaveGameManager.Instance.AddSuspendCallback(SaveState);
		}

		public static GameProgressManager Instance {
			get {
				if(instance == null) {
					// The first access builds the instance, which reads the save and queries
					// SectorBalancing.
					instance = new GameProgressManager();
				}

				return instance;
			}
		}

		public static SaveData_v05 ConvertSaveGame(object _obj ) {
			return SaveData_v05.Convert(_obj);
		}

		private void restoreState() {
			var state = SaveGameManager.Instance.GetState(this);

			// GetState yields a raw object; conversion brings an older save version into the v05
			// shape before its fields are copied.
			var currentState = ConvertSaveGame(state);

			currentSector = currentState.Sector;
			killedEnemiesInSector = currentState.KilledEnemies;
			ascensions = currentState.Ascensions;
			highestSector = currentState.HighestSector;
			transactions = currentState.Transactions;
		}

		public bool supportsRefresh() {
			return true;
		}

		public void RefreshData() {
			restoreState();
			calculateSectorData();
			// As in the constructor, a save left at the boss reopens in the failed-boss state.
			lastBossFailed = killedEnemiesInSector >= EnemiesInSector;
		}

		public void SaveData() {
			SaveState();
		}
		
		private SaveGameDataV3 getSaveGame() {
			var _progressSaveState = new SaveData_v05();
			_progressSaveState.Sector = currentSector;
			// The kill count is held as a double and cast to int here, so a fraction is truncated.
			_progressSaveState.KilledEnemies = (int) killedEnemiesInSector;
			_progressSaveState.Ascensions = ascensions;
			// Saves the property rather than the field, so a recorded highest of 5 with current
			// sector 7 stores 7.
			_progressSaveState.HighestSector = this.HighestSector;
			_progressSaveState.Transactions = transactions;
			return _progressSaveState;
		}

		private void SaveState() {
			var _currentGameState = getSaveGame();
			SaveGameManager.Instance.StoreSaveGame<SaveGameDataV3>(this, _currentGameState, GameContext.Instance.Playtime);
		}

		/// <summary>
		/// Stores an IncSector command under a fresh GUID and returns an action that runs it. The
		/// first call runs it with events, removes it and saves; later calls find no entry and do
		/// nothing. Until some save happens, the queued entry exists only in memory.
		/// </summary>
		public Action QueueIncSectorTransaction() {
			var _id = Guid.NewGuid().ToString();

			transactions.Add(_id, new TransactionCmd_v01 {
				Type = TransactionCmdType.IncSector
			});

			return () => { processTransaction(_id); };
		}
		
		private void processTransactionCmd(TransactionCmd_v01 _cmd, bool _withEvent = true) {
			switch (_cmd.Type) {
				case TransactionCmdType.IncSector:
					IncrementSector(_withEvent);
				break;
				// IncSector is the only command type; any other value is ignored.
				default:
				break;
			}
		}

		private void processTransaction(string _id) {
			if(transactions.ContainsKey(_id)) {
				var _cmd = transactions[_id];

				processTransactionCmd(_cmd);

				transactions.Remove(_id);

				SaveState();
			}
		}

		/// <summary>
		/// Runs every pending command without events, so three queued commands advance three
		/// sectors silently. IncrementSector also saves on each pass, while the commands are still
		/// listed; the list is cleared and saved only after the loop.
		/// </summary>
		public void ProcessAllPendingTransactions() {
			if(transactions.Count > 0) {
				var _commands = transactions.Values;
				foreach (var _command in _commands) {
					processTransactionCmd(_command, false);
				}
				transactions.Clear();

				SaveState();
			}
		}

		// Events
		public event Action SectorProgressChanged;
		public event Action SectorChanged;
		public event Action BossStateChanged;
		public event Action EnemyKilled;

		private void NotifySectorProgressChanged() {
			if(SectorProgressChanged != null) {
				SectorProgressChanged();
			}
		}

		private void NotifySectorChanged() {
			if(SectorChanged != null) {
				SectorChanged();
			}
		}

		private void NotifyBossStateChanged() {
			if(BossStateChanged != null) {
				BossStateChanged();
			}
		}

		// Sector
		public int CurrentSector  {
			get {
				return currentSector;
			}
		}

		/// <summary>
		/// Resets the kill count and boss flag and recomputes the quota before notifying, so
		/// listeners see the new sector's numbers.
		/// </summary>
		public void IncrementSector(bool _withEvent = true) {
			currentSector += 1;
			killedEnemiesInSector = 0;
			lastBossFailed = false;

			calculateSectorData();

			if(_withEvent) {
				NotifySectorChanged();
			}

			SaveState();
		}

		public void PremiumSectorJump(int _sector, bool _withEvent = true) {
			// Only a forward jump changes anything; a target at or below the current sector skips
			// the event and the save.
			if(currentSector < _sector) {
				currentSector = _sector;
				killedEnemiesInSector = 0;
				lastBossFailed = false;

				calculateSectorData();

				if(_withEvent) {
					NotifySectorChanged();
				}

				SaveState();
			}
		}

		public int HighestSector {
			get { 
				// With highestSector 4 and current sector 6 this returns 6.
				return System.Math.Max(highestSector, CurrentSector);
			}
		}

		public int Ascensions {
			get { 
				return ascensions;
			}
		}

		public void Ascend() {
			// The record is taken before currentSector is reset to 1, or the reached sector would
			// be lost.
			if(highestSector < currentSector) {
				highestSector = currentSector;
			}

			ascensions += 1;
			currentSector = 1;
			killedEnemiesInSector = 0;
			lastBossFailed = false;

			calculateSectorData();
			NotifySectorChanged();
			SaveState();
		}

		public void CheatToSectorEnd() {
			if(ClientInfoManager.Instance.ShowDebugUI) {
				// Adds the remaining count so kills reach the quota; this happens only while the
				// debug UI is shown.
				killedEnemiesInSector += LeftEnemiesInSector;
			}
		}

		// last boss
		public bool LastBossFailed { get { return lastBossFailed; } }

		public void SetLastBossFailed() {
			lastBossFailed = true;

			NotifyBossStateChanged();
		}

		public int PremiumBossRetryCount { get { return premiumBossRetryCount; } }

		public void IncPremiumBossRetry() {
			// Neither this count nor bossFightInProgress is part of the save record.
			premiumBossRetryCount += 1;
		}

		// events
		public bool IsBossFightInProgress { get { return bossFightInProgress; } }

		public void OnBossFightStarted() {
			// The retry count starts at zero for each boss fight.
			premiumBossRetryCount = 0;
			bossFightInProgress = true;
			NotifySectorProgressChanged();
			NotifyBossStateChanged();
		}

		public void OnBossFightEnded() {
			bossFightInProgress = false;
			NotifySectorProgressChanged();
			NotifyBossStateChanged();
		}


		// Enemies
		public int KilledEnemiesInSector {
			get {
				return (int)killedEnemiesInSector;
			}
		}

		public float KilledEnemiesInSectorPerCent {
			get {
				// Capped at 1, so 15 kills against a quota of 10 report 1.0 rather than 1.5.
				return Mathf.Min(1.0f, (float)killedEnemiesInSector / (float) EnemiesInSector);
			}
		}

		public void IncrementKilledEnemy(int _count) {
			// Kills are not clamped to the quota; SectorCompleted and LeftEnemiesInSector handle
			// the overshoot.
			killedEnemiesInSector += _count;

			if(EnemyKilled != null) {
				EnemyKilled();
			}

			NotifySectorProgressChanged();
		}

		private int enemiesInSector;
		private int EnemiesInSector { get { return Mathf.RoundToInt((float)enemiesInSector); } }
		public int LeftEnemiesInSector {
			get {
				// Floored at zero: a quota of 10 with 12 kills leaves 0, not -2.
				return Mathf.Max(0, EnemiesInSector - KilledEnemiesInSector);
			}
		}

		// resources
		private double killedEnemiesInSector = 0;

		private void calculateSectorData() {
			var _currentSector = CurrentSector;
			enemiesInSector = SectorBalancing.Instance.GetEnemyCountForSector(_currentSector);
		}

		public bool IdleMoneyAllowed {
			get {
				// Idle money opens from sector 3 onward, or in any sector once the player has
				// ascended at least once.
				return CurrentSector > 2 || Ascensions > 0;
			}
		}

		public bool SectorCompleted {
			get { return killedEnemiesInSector >= EnemiesInSector; }
		}
	}
}
