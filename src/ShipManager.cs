/*
 * Holds the player's ship state: property levels, chosen ship parts and color style, fragment
 * counts per part, ability slot assignments, and a queue of pending commands. A single lazily
 * created instance loads the ship configs, restores its state from SaveGameManager, upgrades any
 * older save layout to SaveData_v07 by passing each older version's Convert in as the fallback,
 * and then clears duplicate ability slots. Ability and fragment commands are first stored and
 * saved as transactions, and then run through the returned action or through
 * ProcessAllPendingTransactions. Level upgrades spend credits and schedule a delayed save. DPS is
 * cached and recomputed only after a change marks it dirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;
using aldetor.tracking;
using aldetor.savegame;
using System.Linq;


namespace aldetor
{
    public class ShipManager : ISaveGameDataManager
    {
		/// <summary>
		/// Backing field for Instance; it stays null until first access.
		/// </summary>
		private static ShipManager instance;

		
		#region Save Game

		/// <summary>
		/// Oldest save layout, with lowercase field names. All versions use the same defaults:
		/// Hull, Missile and Abilities start at level 1 and MachineGun at 0, so
		/// IsShipPropertyUnlocked reports the machine gun as locked on a fresh save.
		/// </summary>
		[Serializable]
		public class SaveData_v01 : ISaveGameData
		{
			public Dictionary<ShipPropertyType, int> propertyLevels;
			public Dictionary<ShipAbilityType, int> abilityLevels;

			public SaveData_v01() {
				propertyLevels = new Dictionary<ShipPropertyType, int>() {
					{ ShipPropertyType.Hull, 1 },
					{ ShipPropertyType.Missile, 1 },
					{ ShipPropertyType.MachineGun, 0 },
					{ ShipPropertyType.Abilities, 1 }
				};

				abilityLevels = new Dictionary<ShipAbilityType, int>();
			}

			public override int Version
			{
				get
				{
					return 1;
				}
			}

			public static SaveData_v01 Convert(object _obj)
			{
				// The null fallback makes this the end of the conversion chain; there is no older
				// layout to try.
				return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
			}
		}

		/// <summary>
		/// Replaces v01's per-ability levels with a map from slot index to ability id.
		/// </summary>
		[Serializable]
		public class SaveData_v02 : ISaveGameData {
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;

			public SaveData_v02() {
				PropertyLevels = new Dictionary<ShipPropertyType, int>() {
					{ ShipPropertyType.Hull, 1 },
					{ ShipPropertyType.Missile, 1 },
					{ ShipPropertyType.MachineGun, 0 },
					{ ShipPropertyType.Abilities, 1 }
				};

				AssignedAbilities = new Dictionary<int, string>();
			}

			public override int Version
			{
				get {
					return 2;
				}
			}

			/// <summary>
			/// Written by hand instead of through SaveGameUtil. An existing v02 is returned
			/// unchanged. Otherwise only the v01 property levels are copied over, so ability levels
			/// are dropped and AssignedAbilities starts empty. If v01 conversion gives null, the
			/// defaults stay.
			/// </summary>
			public static SaveData_v02 Convert(object _obj)
			{
				if( _obj is SaveData_v02 )
					return (SaveData_v02)_obj;

				var old = SaveData_v01.Convert( _obj );
				var data = new SaveData_v02();
				
				if (old != null)
				{
					data.PropertyLevels = old.propertyLevels;
				}

				return data;
			}
		}

		/// <summary>
		/// Adds Transactions so queued commands survive a restart.
		/// </summary>
		[Serializable]
		public class SaveData_v03 : ISaveGameData {
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;

			public SaveData_v03() {
				PropertyLevels = new Dictionary<ShipPropertyType, int>() {
					{ ShipPropertyType.Hull, 1 },
					{ ShipPropertyType.Missile, 1 },
					{ ShipPropertyType.MachineGun, 0 },
					{ ShipPropertyType.Abilities, 1 }
				};

				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
			}

			public override int Version
			{
				get {
					return 3;
				}
			}

			public static SaveData_v03 Convert(object _obj)
			{
				// Passing SaveData_v02.Convert as the fallback lets older data be upgraded step by
				// step through each previous version.
				return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
			}
		}

		/// <summary>
		/// Same fields as v03; only the base type changes, to ISaveGameDataV2.
		/// </summary>
		[Serializable]
		public class SaveData_v04 : ISaveGameDataV2
		{
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;

			public SaveData_v04()
			{
				PropertyLevels = new Dictionary<ShipPropertyType, int>() {
					{ ShipPropertyType.Hull, 1 },
					{ ShipPropertyType.Missile, 1 },
					{ ShipPropertyType.MachineGun, 0 },
					{ ShipPropertyType.Abilities, 1 }
				};

				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
			}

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

		/// <summary>
		/// Same fields again, now derived from SaveGameDataV3.
		/// </summary>
		[Serializable]
		public class SaveData_v05 : SaveGameDataV3 {
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;

			public SaveData_v05() {
				PropertyLevels = new Dictionary<ShipPropertyType, int>() {
					{ ShipPropertyType.Hull, 1 },
					{ ShipPropertyType.Missile, 1 },
					{ ShipPropertyType.MachineGun, 0 },
					{ ShipPropertyType.Abilities, 1 }
				};

				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
			}

			public override int Version
			{
				get {
					return 5;
				}
			}

			public static SaveData_v05 Convert( object _obj )
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v05>( _obj, SaveData_v04.Convert );
			}
		}

		/// <summary>
		/// Adds the chosen ship part per slot type and the color style, which defaults to Yellow.
		/// </summary>
		[Serializable]
		public class SaveData_v06 : SaveGameDataV3 {
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
			public Dictionary<ShipPartType, string> SelectedShipParts;
			public ShipColorStyle SelectedColorStyle;

			public SaveData_v06( ) {
				PropertyLevels = new Dictionary<ShipPropertyType, int>() {
					{ ShipPropertyType.Hull, 1 },
					{ ShipPropertyType.Missile, 1 },
					{ ShipPropertyType.MachineGun, 0 },
					{ ShipPropertyType.Abilities, 1 }
				};

				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
				SelectedShipParts = new Dictionary<ShipPartType, string>();
				SelectedColorStyle = ShipColorStyle.Yellow;
			}

			public override int Version {
				get {
					return 6;
				}
			}

			public static SaveData_v06 Convert( object _obj )
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v06>( _obj, SaveData_v05.Convert );
			}
		}

		/// <summary>
		/// Adds fragment counts per part id. This is the layout getSaveGame writes and restoreState
		/// reads.
		/// </summary>
		[Serializable]
		public class SaveData_v07 : SaveGameDataV3 {
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
			public Dictionary<ShipPartType, string> SelectedShipParts;
			public ShipColorStyle SelectedColorStyle;
			public Dictionary<string, int> ShipFragments;

			public SaveData_v07( ) {
				PropertyLevels = new Dictionary<ShipPropertyType, int>() {
					{ ShipPropertyType.Hull, 1 },
					{ ShipPropertyType.Missile, 1 },
					{ ShipPropertyType.MachineGun, 0 },
					{ ShipPropertyType.Abilities, 1 }
				};

				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
				SelectedShipParts = new Dictionary<ShipPartType, string>();
				SelectedColorStyle = ShipColorStyle.Yellow;
				ShipFragments = new Dictionary<string, int>();
			}

			public override int Version {
				get {
					return 7;
				}
			}

			public static SaveData_v07 Convert( object _obj ) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v07>( _obj, SaveData_v06.Convert );
			}
		}

		#endregion

		#region Transaction Commands
		public enum TransactionCmdType {
			AssignAbility,
			IncFragment
		}

		/// <summary>
		/// Data holds an ability id for AssignAbility and a ship part id for IncFragment.
		/// </summary>
		[Serializable]
		public class TransactionCmd_v01 {
			public TransactionCmdType Type;
			public string Data;
		}
		/// <summary>
		/// Pending commands keyed by a GUID string. restoreState replaces this with the loaded
		/// dictionary.
		/// </summary>
		private Dictionary<string, TransactionCmd_v01> transactions = new Dictionary<string, TransactionCmd_v01>( );
		#endregion

		// loaded configs at runtime
		private readonly PlayerShipConfig[] playerShipConfigs;


		// player ship properties
		private Dictionary<ShipPropertyType, int> shipPropertyLevels = new Dictionary<ShipPropertyType, int>();
		/// <summary>
		/// Keyed by ship part id; AddFragment and getShipPartBoostMultiplicator look the same id up
		/// in ShipPartManager.
		/// </summary>
		private Dictionary<string, int> fragments = new Dictionary<string, int>();
		private Dictionary<ShipPartType, string> selectedShipParts = new Dictionary<ShipPartType, string>();
		private Dictionary<int, string> assignedAbilities = new Dictionary<int, string>();
		private ShipColorStyle selectedColorStyle;


		/// <summary>
		/// The order matters: deduplication works on the dictionary restoreState just loaded. The
		/// cleaned slots are not saved here; they are written with the next saveState.
		/// </summary>
		private ShipManager()
		{
			playerShipConfigs = Resources.LoadAll<PlayerShipConfig>("Config");

			restoreState();
			ensureSingleAbilityAssignments();
		}


		/// <summary>
		/// The first access builds the manager, which loads configs from Resources and reads the
		/// save.
		/// </summary>
		public static ShipManager Instance
		{
			get {
				
				if (instance == null)
					instance = new ShipManager();
				return instance;
			}
		}

		/// <summary>
		/// Entry point that turns whatever the save system returns into the current v07 layout.
		/// </summary>
		public static ShipManager.SaveData_v07 ConvertSaveGame( object _obj )
		{
			return SaveData_v07.Convert( _obj );
		}

		private void restoreState() {
			var save = SaveGameManager.Instance.GetState( this );
			var data = ConvertSaveGame( save );

			// The loaded dictionaries are used directly, so later changes edit the same
			// collections that getSaveGame hands back to the save system.
			shipPropertyLevels = data.PropertyLevels;
			assignedAbilities = data.AssignedAbilities;
			transactions = data.Transactions;
			selectedShipParts = data.SelectedShipParts;
			selectedColorStyle = data.SelectedColorStyle;
			fragments = data.ShipFragments;
		}

		public bool supportsRefresh( ) {
			return true;
		}

		/// <summary>
		/// Reloads from the save and marks DPS dirty, since levels and fragments may have changed.
		/// Duplicate ability slots are not cleared again here.
		/// </summary>
		public void RefreshData( )
		{
			restoreState( );
			setDpsDirty( );
		}


		
		public void SaveData() {
			saveState( );
		}

		/// <summary>
		/// Wraps the live collections in a v07 object instead of copying them.
		/// </summary>
		private SaveGameDataV3 getSaveGame()
		{
			return new SaveData_v07() {
				PropertyLevels = shipPropertyLevels,
				AssignedAbilities = assignedAbilities,
				Transactions = transactions,
				SelectedShipParts = selectedShipParts,
				SelectedColorStyle = selectedColorStyle,
				ShipFragments = fragments,
			};
		}


		private void saveState() {
			var save = getSaveGame();
			SaveGameManager.Instance.StoreSaveGame( this, save, GameContext.Instance.Playtime );
		}


		#region Player Commands

		/// <summary>
		/// The command is added and saved before it runs, so if the returned action is never called
		/// it is still in the save and ProcessAllPendingTransactions replays it later. Calling the
		/// action a second time does nothing, because processTransaction has already removed the
		/// id.
		/// </summary>
		public Action QueueAssignAbility( PlayerShipAbilityConfig _ability )
		{
			var transactionId = Guid.NewGuid( ).ToString( );
			transactions.Add( transactionId, new TransactionCmd_v01( ) {
				Type = TransactionCmdType.AssignAbility,
				Data = _ability.Id,
			} );
			saveState( );

			return ( ) => {
				processTransaction( transactionId );
			};
		}

		public Action QueueIncrementFragment( string _fragmentId )
		{
			var transactionId = Guid.NewGuid( ).ToString( );
			transactions.Add( transactionId, new TransactionCmd_v01( ) {
				Type = TransactionCmdType.IncFragment,
				Data = _fragmentId,
			} );
			saveState( );

			return ( ) => {
				processTransaction( transactionId );
			};
		}

		/// <summary>
		/// The two types are checked separately, so each command runs exactly one branch. The event
		/// flag is passed on only to the ability assignment.
		/// </summary>
		private void ProcessTransactionCmd( TransactionCmd_v01 _cmd, bool _withEvent = true ) {
			if ( _cmd.Type == TransactionCmdType.AssignAbility ) {
				var ability = AbilityManager.Instance.GetById( _cmd.Data );
				AbilityManager.Instance.AssignAbility( ability, _withEvent );
			}

			if ( _cmd.Type == TransactionCmdType.IncFragment ) {
				AddFragment( _cmd.Data );
			}
		}

		/// <summary>
		/// Unknown ids are ignored. The command is removed and the state saved only after it has
		/// run.
		/// </summary>
		private void processTransaction( string _id, bool _withEvent = true ) {
			if ( transactions.ContainsKey( _id ) ) {
				var transaction = transactions[ _id ];
				ProcessTransactionCmd( transaction, _withEvent );
				transactions.Remove( _id );

				saveState( );
			}
		}

		/// <summary>
		/// Replays leftover commands without events. The dictionary is cleared after the loop, not
		/// inside it, because removing entries during foreach would throw. Everything is saved once
		/// at the end.
		/// </summary>
		public void ProcessAllPendingTransactions( ) {
			if ( transactions.Count > 0 ) {
				foreach (var transaction in transactions.Values) {
					ProcessTransactionCmd( transaction, false );
				}

				transactions.Clear( );

				saveState( );
			}
		}

		#endregion


		#region Player Properties


		public event Action<ShipPropertyType> ShipPropertyUpgraded;


		// Debug only
		public void ResetLevels()
		{
			// Sets all four properties to 1, including MachineGun, which a fresh save starts at 0,
			// so this also unlocks the machine gun.
			shipPropertyLevels[ShipPropertyType.MachineGun] = 1;
			shipPropertyLevels[ShipPropertyType.Missile] = 1;
			shipPropertyLevels[ShipPropertyType.Hull] = 1;
			shipPropertyLevels[ShipPropertyType.Abilities] = 1;

			saveState();
			setDpsDirty();
		}


		/// <summary>
		/// A missing property counts as level 0, that is, locked.
		/// </summary>
		public int GetLevel( ShipPropertyType _type )
		{
			if (shipPropertyLevels.ContainsKey(_type))
				return shipPropertyLevels[_type];
			return 0;
		}


		public ShipLevelData GetLevelTrackingData()
		{
			// Hull is reported in the shield field.
			return new ShipLevelData() {
				mg = GetLevel(ShipPropertyType.MachineGun),
				missile = GetLevel(ShipPropertyType.Missile),
				shield = GetLevel(ShipPropertyType.Hull),
				ability = GetLevel(ShipPropertyType.Abilities)
			};
		}


		public bool IsShipPropertyUnlocked( ShipPropertyType _type )
		{
			var level = GetLevel( _type );
			return level > 0;
		}


		/// <summary>
		/// Any type outside these four cases returns a neutral multiplier of 1.
		/// </summary>
		public double GetShipPropertyBoost(ShipPropertyType _type, bool _permanentOnly)
		{
			switch (_type)
			{
				case ShipPropertyType.MachineGun:
					return BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage, _permanentOnly);

				case ShipPropertyType.Missile:
					return BoostManager.Instance.GetBoostedValue(BoostQueryType.MissileDamage, _permanentOnly);

				case ShipPropertyType.Abilities:
					return BoostManager.Instance.GetBoostedValue(BoostQueryType.AbilityValue, _permanentOnly);

				case ShipPropertyType.Hull:
					return BoostManager.Instance.GetBoostedValue(BoostQueryType.Hull, _permanentOnly);
			}

			return 1;
		}


		public double GetShipPropertyValue( ShipPropertyType _type)
		{
			// Level 0 is passed to CalculateValue as is, so the result for a locked property
			// depends on the config's curve.
			var config = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type);

			int level = GetLevel(_type);
			return config.Value.CalculateValue(level);
		}

		/// <summary>
		/// Returns Value(level + levels) minus Value(level). For example, at level 3 with _levels
		/// 2, the result is Value(5) minus Value(3).
		/// </summary>
		public double GetShipPropertyUpgradeIncrease( ShipPropertyType _type, int _levels = 1 )
		{
			var config = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type);

			int level = GetLevel(_type);
			double cur = config.Value.CalculateValue(level);
			double next = config.Value.CalculateValue(level + _levels);
			double diff = next - cur;

			return diff;
		}

		/// <summary>
		/// Adds the cost of each step, starting at the current level. At level 3 with _levels 2,
		/// the cost is Cost(3) + Cost(4). A _levels of 0 or less gives 0.
		/// </summary>
		public double GetShipPropertyUpgradeCost( ShipPropertyType _type, int _levels = 1)
		{
			var config = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type);

			int level = GetLevel(_type);
			var cost = 0.0;

			for (var i = 0; i < _levels; i++)
				cost += config.Cost.CalculateValue(level + i);

			return cost;
		}

		/// <summary>
		/// Total price of raising all four properties by the same number of levels.
		/// </summary>
		public double GetShipPropertyUpgradeCost(int _levels)
		{
			var k = 0.0;

			k += GetShipPropertyUpgradeCost( ShipPropertyType.MachineGun, _levels );
			k += GetShipPropertyUpgradeCost( ShipPropertyType.Missile, _levels );
			k += GetShipPropertyUpgradeCost( ShipPropertyType.Hull, _levels );
			k += GetShipPropertyUpgradeCost( ShipPropertyType.Abilities, _levels );

			return k;
		}

		/// <summary>
		/// The cost is based on the level before the upgrade. If UseCredits returns false, nothing
		/// changes. On success the level is set, listeners are told, DPS is marked dirty, and
		/// saving is handed to a delayed store job 5 seconds later instead of saving at once.
		/// </summary>
		public void UpgradeShipProperty( ShipPropertyType _type, int _levels = 1 )
		{
			int orig = GetLevel(_type);
			var cost = GetShipPropertyUpgradeCost( _type, _levels );
			if ( WalletManager.Instance.UseCredits( cost ) )
			{
				if (!shipPropertyLevels.ContainsKey(_type))
					shipPropertyLevels.Add(_type, orig + _levels);
				else
					shipPropertyLevels[_type] = orig + _levels;

				if (ShipPropertyUpgraded != null)
					ShipPropertyUpgraded(_type);

				setDpsDirty();

				SaveGameManager.Instance.AddDelayedStoreJob( SaveGameAspect.Ship, saveState, 5.0f );
			}
		}


		/// <summary>
		/// Raised by AddFragment only when the new count unlocks a modifier tier.
		/// </summary>
		public event Action ShipBoostChanged;


		/// <summary>
		/// Sum of fragments across all parts; 0 when none are collected.
		/// </summary>
		public int CollectedFragments {
			get {
				int c = 0;
				foreach ( var f in fragments.Values )
					c += f;
				return c;
			}
		}
		

		/// <summary>
		/// A first fragment is added at 0 and then incremented, so it ends at 1. The tier check
		/// uses the new count. Nothing is saved here; queued IncFragment commands save through
		/// processTransaction.
		/// </summary>
		public void AddFragment( string _id )
		{
			if ( !fragments.ContainsKey(_id) ) {
				fragments.Add( _id, 0 );
			}

			fragments[_id] += 1;

			// check wether the fragment will really change any boni
			var shipPart = ShipPartManager.Instance.GetById(_id);
			if (shipPart.Modifier.HasJustUnlockedTier(fragments[_id])) {
				setDpsDirty();

				if (ShipBoostChanged != null)
					ShipBoostChanged();
			}
		}

		public int GetCollectedFragments( string _id )
		{
			if ( fragments.ContainsKey(_id) )
				return fragments[_id];

			return 0;
		}

		public ShipColorStyle GetAssignedColorStyle( )
		{
			return selectedColorStyle;
		}


		/// <summary>
		/// Not saved here; the style is written with the next saveState.
		/// </summary>
		public void AssignColorStyle( ShipColorStyle _style )
		{
			selectedColorStyle = _style;
		}

		/// <summary>
		/// Falls back to the type's default part when no part was chosen.
		/// </summary>
		public string GetAssignedShipPart( ShipPartType _type )
		{
			if ( selectedShipParts.ContainsKey( _type ) )
				return selectedShipParts[ _type ];
			
			return ShipPartManager.Instance.GetDefaultPartId( _type );
		}

		/// <summary>
		/// Builds a pooled instance of the chosen part, or null if the part config or any prefab is
		/// missing. If the part has no prefab, the default part's prefetched prefab is used, but
		/// the material still comes from the chosen part. The color style picks the material, with
		/// DefaultMaterial as the fallback. The keyword is turned off on that material object
		/// itself, so it applies to every renderer using it.
		/// </summary>
		private GameObject GetShipPart(ShipPartType _type)
		{
			var partId = GetAssignedShipPart(_type);
			var partConfig = ShipPartManager.Instance.GetById(partId);
			if (partConfig == null)
				return null;

			var colorStyle = GetAssignedColorStyle();

			var prefab = partConfig.Prefab;
			if (prefab == null ) {
				var defaultPartId = ShipPartManager.Instance.GetDefaultPartId( _type );
				prefab = ShipPartManager.Instance.GetPrefetchable( defaultPartId );
			}

			if ( prefab == null )
				return null;

			var go = PooledObjectManager.Instance.GetObject( prefab, prefab.transform.position, prefab.transform.rotation );
			var rend = go.GetComponent<MeshRenderer>();
			
			if (rend) {
				var mat = partConfig.ColorMapping.GetMaterial(colorStyle);
				
				if (mat == null)
					mat = partConfig.DefaultMaterial;
				mat.DisableKeyword("AMBIENT_ON");
				
				rend.sharedMaterial = mat;
			}
			return go;
		}

		/// <summary>
		/// Adds or replaces the part for its slot type without saving.
		/// </summary>
		public void AssignShipPart( ShipPartConfig _shipPart )
		{
			if ( selectedShipParts.ContainsKey(_shipPart.Type) )
				selectedShipParts[_shipPart.Type] = _shipPart.Id;
			else
				selectedShipParts.Add( _shipPart.Type, _shipPart.Id );
		}


		/// <summary>
		/// The boost depends on how many fragments are collected for the part currently chosen in
		/// that slot.
		/// </summary>
		private double getShipPartBoostMultiplicator(ShipPartType _type, BoostQueryType _query) {
			var partId = GetAssignedShipPart( _type );
			var frags = GetCollectedFragments( partId );
			var config = ShipPartManager.Instance.GetById( partId );

			return config.Modifier.GetBoostValue( _query, frags );
		}

		/// <summary>
		/// Adds up the boosts of the cockpit, jet and wing parts.
		/// </summary>
		public double GetShipBoostMultiplicator(BoostQueryType _query) {
			var k = 0.0;

			k += getShipPartBoostMultiplicator( ShipPartType.Cockpit, _query );
			k += getShipPartBoostMultiplicator( ShipPartType.Jet, _query );
			k += getShipPartBoostMultiplicator( ShipPartType.Wing, _query );

			return k;
		}

		/// <summary>
		/// Additive queries add k; all others scale by 1 + k. With an origin of 100 and k of 0.25,
		/// the result is 100.25 or 125.
		/// </summary>
		public double CalculateShipPartBoost(double _origin, BoostQueryType _query)
		{
			var k = GetShipBoostMultiplicator( _query );

			if ( _query.isAdditive() )
				return _origin + k;

			return _origin * ( 1 + k );
		}


		#endregion


		#region Player Ship


		private PlayerShip playerShip;
		public PlayerShip PlayerShip { get { return playerShip; } }


		/// <summary>
		/// Pre-fills the pool with one instance of the first config's prefab; any other configs are
		/// not used.
		/// </summary>
		public void RequirePlayerShip()
        {
			if (playerShipConfigs != null && playerShipConfigs.Length > 0)
			{
                PooledObjectManager.Instance.Require(playerShipConfigs[0].Prefab, 1);
			}
        }


        /// <summary>
        /// Any existing ship is released first. A part is placed under the container for each
        /// ShipPartType that yields an object, and passing false keeps the prefab's local
        /// transform. Returns null when no configs were loaded.
        /// </summary>
        public PlayerShip InstatiatePlayerShip()
        {
            if (playerShipConfigs != null && playerShipConfigs.Length > 0)
            {
				if (playerShip != null)
				{
					DestroyPlayerShip();
				}


                var config = playerShipConfigs[0];
                var go = PooledObjectManager.Instance.GetObject(config.Prefab);
                playerShip = go.GetComponent<PlayerShip>();


				// instantiate part objects

				foreach (ShipPartType t in Enum.GetValues(typeof(ShipPartType)))
				{
					var partGo = GetShipPart(t);
					if (partGo == null)
						continue;

					partGo.transform.SetParent(playerShip.ShipPartContainer, false);
				}

				// Forwards the ship's lethal-damage event through this manager's own event;
				// DestroyPlayerShip removes this handler.
				playerShip.BeforeLethalPlayerDamage += onBeforeLethalPlayerDamage;
				// assigne abilities
				AbilityManager.Instance.ResetAbilities( );

                return playerShip;
            }

            return null;
        }


        public void DestroyPlayerShip()
        {
			// Must only be called while a ship exists, because playerShip is used without a null
			// check. Parts are released before the ship itself.
			for (var i = 0; i < playerShip.ShipPartContainer.childCount; i++)
			{
				var child = playerShip.ShipPartContainer.GetChild(i);
				PooledObjectManager.Instance.ReleaseObject(child.gameObject);
			}

			PooledObjectManager.Instance.ReleaseObject(playerShip.gameObject);
			playerShip.BeforeLethalPlayerDamage -= onBeforeLethalPlayerDamage;
			playerShip = null;
        }


        #endregion


        #region Abilities

		/// <summary>
		/// Returns the live dictionary, so callers edit the stored assignments directly.
		/// </summary>
		public Dictionary<int, string> AssignedAbilities { get { return assignedAbilities; } }


        /// <summary>
        /// Adds or replaces the slot's ability and saves at once.
        /// </summary>
        public void SetAssignedAbility(int _slot, string _id)
        {
            if (assignedAbilities.ContainsKey(_slot))
                assignedAbilities[_slot] = _id;
            else
                assignedAbilities.Add(_slot, _id);

            saveState();
        }


        public void ClearAssignedAbility()
        {
            assignedAbilities.Clear();
            saveState();
        }

        #endregion


        #region DPS


        /// <summary>
        /// Cached result, valid only while dpsDirty is false.
        /// </summary>
        private double dps;
        private bool dpsDirty = true;


		/// <summary>
		/// Recomputes on first read after any change that called setDpsDirty.
		/// </summary>
		public double CurrentDPS {
			get {
				if ( dpsDirty )
					updateDps( );
				return dps;
			}
		}

		private void updateDps( ) {
			var mg = GetShipPropertyValue( ShipPropertyType.MachineGun );
			var mg2 = BoostHelper.CalculateBoostedValue( mg, BoostQueryType.MachineGunDamage );

			var mi = GetShipPropertyValue( ShipPropertyType.Missile );
			var mi2 = BoostHelper.CalculateBoostedValue( mi, BoostQueryType.MissileDamage);

			// The missile value is weighted by 8. For example, boosted values of 10 and 5 give 10
			// + 8 × 5 = 50.
			this.dps = mg2 + 8 * mi2;

			dpsDirty = false;
		}

		private void setDpsDirty() {
			this.dpsDirty = true;
        }

		#endregion

		/// <summary>
		/// Raised just before the current ship would take lethal damage.
		/// </summary>
		public event Action BeforeLethalPlayerDamage;

		// fix for double assigned abilities
		void ensureSingleAbilityAssignments()
		{
			// The first slot met for each ability id keeps it. Later duplicates are set to null
			// rather than removed, so their slot keys remain. They are collected first because
			// changing the dictionary during foreach would throw.
			var usedIds = new HashSet<string>();
			var slotsToDelete = new List<int>();

			foreach (var keyValue in assignedAbilities) {
				if ( !usedIds.Contains( keyValue.Value ) ) {
					usedIds.Add( keyValue.Value );
				} else {
					slotsToDelete.Add( keyValue.Key );
				}
			}

			for (var i = 0; i < slotsToDelete.Count; i++) {
				assignedAbilities[slotsToDelete[i]] = null;
			}
		}


		/// <summary>
		/// Lets listeners subscribe once to the manager instead of to each new ship instance.
		/// </summary>
		void onBeforeLethalPlayerDamage() {
			if (BeforeLethalPlayerDamage != null)
				BeforeLethalPlayerDamage();
		}

	}
}
