using System;
using aldetor.balancing;

namespace aldetor
{
	/// <summary>
	/// Where the player will stand after a span of active play from now; generated objectives
	/// take their targets from it. Active play kills an enemy every SECONDS_PER_ENEMY seconds and
	/// spends SECONDS_PER_BOSS on each boss.
	/// </summary>
	public static class ProgressUtil
	{
		private const double SECONDS_PER_ENEMY = 2.0;
		private const double SECONDS_PER_BOSS = 30.0;
		private const int MAX_STEPS = 1000;

		/// <summary>
		/// The sector reached after the given seconds, at least the next one.
		/// </summary>
		public static double GetSectorProgression(double _seconds)
		{
			int current = GameProgressManager.Instance.CurrentSector;
			int sector = current;
			double left = _seconds;
			for (int i = 0; i < MAX_STEPS; i++)
			{
				double needed = Math.Max(1, SectorBalancing.Instance.GetEnemyCountForSector(sector)) * SECONDS_PER_ENEMY;
				if (SectorBalancing.Instance.HasBoss(sector))
				{
					needed += SECONDS_PER_BOSS;
				}
				if (needed > left)
				{
					break;
				}
				left -= needed;
				sector++;
			}
			return Math.Max(sector, current + 1);
		}

		/// <summary>
		/// Enemies killed in the given seconds, at least one.
		/// </summary>
		public static double GetEnemyProgression(double _seconds)
		{
			return Math.Max(1, Math.Floor(_seconds / SECONDS_PER_ENEMY));
		}

		/// <summary>
		/// Bosses in the sectors from the current one up to the given sector, at least one.
		/// </summary>
		public static double GetBossesInNextSectors(double _sector)
		{
			int count = 0;
			for (int s = GameProgressManager.Instance.CurrentSector; s <= _sector; s++)
			{
				if (SectorBalancing.Instance.HasBoss(s))
				{
					count++;
				}
			}
			return Math.Max(1, count);
		}

		/// <summary>
		/// The level of the property that a quarter of the credits of the given seconds buys (the
		/// four properties share them), at least the next level.
		/// </summary>
		public static double GetUpgradeProgression(double _seconds, ShipPropertyType _type)
		{
			double credits = _seconds / SECONDS_PER_ENEMY * SectorBalancing.Instance.GetEnemyCredits(GameProgressManager.Instance.CurrentSector) / 4;
			var cost = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type).Cost;
			int level = ShipManager.Instance.GetLevel(_type);
			int levels = 0;
			while (levels < MAX_STEPS && (credits -= cost.CalculateValue(level + levels)) >= 0)
			{
				levels++;
			}
			return level + Math.Max(1, levels);
		}
	}
}
