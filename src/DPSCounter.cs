using System;

namespace aldetor {
	/// <summary>
	/// Caps the damage a command group deals at the given damage per second: passing time adds to
	/// an allowance of at most one second's worth, and each committed hit spends from it.
	/// </summary>
	public class DPSCounter {
		private readonly double dps;
		private double allowance;

		/// <summary>
		/// Starts with a full second's worth, so the group may fire at once.
		/// </summary>
		public DPSCounter(double _dps) {
			dps = _dps;
			allowance = _dps;
		}

		public void IncrementTime(float _dt) {
			allowance = Math.Min(dps, allowance + dps * _dt);
		}

		/// <summary>
		/// A hit bigger than one second's worth passes only with a full allowance, which it then
		/// overdraws.
		/// </summary>
		public bool IsDamgeAllowed(double _damage) {
			return allowance > 0 && allowance >= Math.Min(_damage, dps);
		}

		public void CommitDamage(double _damage) {
			allowance -= _damage;
		}
	}
}
