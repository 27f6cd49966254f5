/*
 * Absorbs damage up to a capacity derived from the enemy's health. UseCapacity consumes it, raises
 * CapacityUsed and, once the capacity is exhausted, CapycityEnded. TestUseCapacity previews the
 * leftover damage without changing anything.
 */
using UnityEngine;
using aldetor;
using System;

namespace aldetor {
	public class EnemyShield : MonoBehaviour, IShield {
		public Collider ColliderObj;
		public bool HasCapacity;
		public double CapacityFactor;
		private double originalCapycity;
		private double capacity;

		public event Action<IShield> CapacityUsed;
		public event Action CapycityEnded;

		public void SetCapacityByHealth(double _health) {
			// Example: health 200 with CapacityFactor 0.5 gives a capacity of 100.
			originalCapycity = _health * CapacityFactor;
			capacity = originalCapycity;
		}

		public float CapacityPercentage {
			get { return (float)(capacity / originalCapycity); }
		}

		public Collider GetCollider() { return ColliderObj; }

		/// <summary>
		/// Returns the damage that passes through. Example: capacity 30 hit for 50 returns 20, sets
		/// capacity to 0 and raises both events.
		/// </summary>
		public double UseCapacity(double _val) {
			if (HasCapacity) {
				if (capacity >= _val) {
					capacity -= _val;
					if (CapacityUsed != null) {
						CapacityUsed(this);
					}
					return 0.0;
				} else {
					double leftDam = _val - capacity;
					capacity = 0;
					if (CapacityUsed != null) {
						CapacityUsed(this);
					}
					if (CapycityEnded != null) {
						CapycityEnded();
					}
					return leftDam;
				}
			}
			// Without HasCapacity the shield absorbs every hit completely.
			return 0.0;
		}

		public double TestUseCapacity(double _val) {
			if (HasCapacity) {
				if (capacity >= _val) {
					return 0.0;
				} else {
					double leftDam = _val - capacity;
					return leftDam;
				}
			}
			return 0.0;
		}
	}
}
