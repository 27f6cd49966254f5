/*
 * A lazily created singleton that, on first access, loads every SectorBalancingConfig and the
 * first SectorBossConfig from the Resources path Config. Configs are grouped by BalancingType,
 * since several configs can share one type. Each getter picks one config of the requested type
 * through GetBalancing and evaluates its BalancingFormula for the sector. A type with no loaded
 * configs gives 0, or null for the formula and boss lookups.
 */
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.statemachine;

namespace aldetor.balancing
{
	public class SectorBalancing
	{
		private static SectorBalancing instance;
		private Dictionary<SectorBalancingType, List<config.SectorBalancingConfig>> balancingConfigs = new Dictionary<SectorBalancingType, List<config.SectorBalancingConfig>>();
		private Dictionary<int, SectorBossConfig.SectorBossEntry> sectorBosses = new Dictionary<int, SectorBossConfig.SectorBossEntry>();

		private SectorBalancing()
		{
			var t = UnityEngine.Resources.LoadAll<config.SectorBalancingConfig>("Config");
			for (int i = 0; i < t.Length; ++i) {
				if (!balancingConfigs.ContainsKey(t[i].BalancingType)) {
					balancingConfigs.Add(t[i].BalancingType, new List<config.SectorBalancingConfig>());
				}
				balancingConfigs[t[i].BalancingType].Add(t[i]);
			}

			var t2 = UnityEngine.Resources.LoadAll<SectorBossConfig>("Config");
			// Only the first SectorBossConfig found is read. Its sectors must be unique, because
			// Dictionary.Add throws on a repeated key.
			if (t2.Length > 0) {
				var s = t2[0].bosses;
				for (int i = 0; i < s.Count; ++i) {
					var b = s[i];
					sectorBosses.Add(b.Sector, b);
				}
			}
		}

		/// <summary>
		/// The first access runs the constructor, which does all the loading.
		/// </summary>
		public static SectorBalancing Instance {
			get {
				if (instance == null) {
					instance = new SectorBalancing();
				}
				return instance;
			}
		}

		/// <summary>
		/// Returns the first config, in load order, whose Conditions evaluate true. If none does,
		/// it returns the last config flagged Default, or null when no config is flagged Default.
		/// </summary>
		private config.SectorBalancingConfig GetBalancing(SectorBalancingType _type)
		{
			if (balancingConfigs.ContainsKey(_type)) {
				var cfgs = balancingConfigs[_type];
				config.SectorBalancingConfig defaultCfg = null;
				for (int i = 0; i < cfgs.Count; ++i) {
					var cfg = cfgs[i];
					if (cfg.Default) {
						defaultCfg = cfg;
					}
					if (cfg.Conditions.Evaluate(null)) {
						return cfg;
					}
				}
				return defaultCfg;
			}

			return null;
		}

		public int GetEnemyCountForSector(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.EnemyCount)) {
				// The cast truncates toward zero, so a formula value of 4.9 gives 4 enemies.
				return (int)GetBalancing (SectorBalancingType.EnemyCount).Balancing.CalculateValue (_sector);
			}

			return 0;
		}

		public double GetEnemyHealth(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.EnemyHealth)) {
				return GetBalancing (SectorBalancingType.EnemyHealth).Balancing.CalculateValue (_sector);
			}

			return 0d;
		}

		public double GetEnemyCredits(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.EnemyCredits)) {
				return GetBalancing (SectorBalancingType.EnemyCredits).Balancing.CalculateValue (_sector);
			}

			return 0d;
		}

		public double GetEnemyDPS(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.EnemyDPS)) {
				return GetBalancing (SectorBalancingType.EnemyDPS).Balancing.CalculateValue (_sector);
			}

			return 0d;
		}

		public double GetEnemyDamage(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.EnemyDamage)) {
				return GetBalancing (SectorBalancingType.EnemyDamage).Balancing.CalculateValue (_sector);
			}

			return 0d;
		}

		public bool HasBoss(int _sector)
		{
			return sectorBosses.ContainsKey (_sector);
		}

		/// <summary>
		/// Returns the boss CommandGroup for the sector, or null when the sector has no entry.
		/// </summary>
		public CommandGroup GetBoss(int _sector)
		{
			if (sectorBosses.ContainsKey(_sector)) {
				return sectorBosses[_sector].Boss;
			}
			return null;
		}

		public double GetBossDPS(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.BossDPS)) {
				return GetBalancing (SectorBalancingType.BossDPS).Balancing.CalculateValue (_sector);
			}

			return 0d;
		}

		public double GetBossHealth(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.BossHealth)) {
				return GetBalancing (SectorBalancingType.BossHealth).Balancing.CalculateValue (_sector);
			}

			return 0d;
		}

		/// <summary>
		/// The same lookup for any type, with _value passed to the formula unchanged.
		/// </summary>
		public double GetGenericBalancing(SectorBalancingType _type, int _value)
		{
			if (balancingConfigs.ContainsKey(_type)) {
				return GetBalancing (_type).Balancing.CalculateValue (_value);
			}
			return 0d;
		}

		/// <summary>
		/// Returns the formula itself, so callers can use methods such as GetNextValueChange, or
		/// null when the type has no configs.
		/// </summary>
		public BalancingFormula GetGenericBalancing(SectorBalancingType _type)
		{
			if (balancingConfigs.ContainsKey(_type)) {
				return GetBalancing(_type).Balancing;
			}
			return null;
		}
	}
}
