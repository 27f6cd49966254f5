/*
 * Abstract base for abilities, covering activation with a completion callback, a value setter, and
 * default and settable critical-hit chance and factor.
 */
using UnityEngine;
using aldetor;

namespace aldetor {
	public abstract class IAbility : MonoBehaviour {
		public abstract void Activate(System.Action _callback);
		public abstract void SetAbilityValue(double _val);
		public abstract double GetDefaultCritChance();
		public abstract double GetDefaultCritFactor();
		public abstract void SetCritStats(double _chance, double _factor);
	}
}
