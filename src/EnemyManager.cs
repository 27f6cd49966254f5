using System.Collections.Generic;
using UnityEngine;

namespace aldetor {
	/// <summary>
	/// Lazily created registry of the live enemies. An Enemy adds itself when it is taken from
	/// the pool and removes itself when it fades out or goes back to the pool.
	/// </summary>
	public class EnemyManager {
		private static EnemyManager instance;

		private readonly List<Enemy> enemies = new List<Enemy>();

		public static EnemyManager Instance {
			get {
				if (instance == null) {
					instance = new EnemyManager();
				}
				return instance;
			}
		}

		public void AddEnemy(Enemy _enemy) {
			if (!enemies.Contains(_enemy)) {
				enemies.Add(_enemy);
			}
		}

		public void RemoveEnemy(Enemy _enemy) {
			enemies.Remove(_enemy);
		}

		/// <summary>
		/// Forgets every enemy, e.g. those destroyed together with the previous scene.
		/// </summary>
		public void Reset() {
			enemies.Clear();
		}

		/// <summary>
		/// A copy, so callers may kill enemies (which removes them) while walking the list.
		/// </summary>
		public List<Enemy> GetAll() {
			return new List<Enemy>(enemies);
		}

		public Enemy GetByName(string _name) {
			for (int i = 0; i < enemies.Count; i++) {
				if (enemies[i] != null && enemies[i].gameObject.name == _name) {
					return enemies[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Only enemies that can be selected and targeted by the player count; null when none.
		/// </summary>
		public Enemy GetNearestEnemy(Vector3 _position) {
			Enemy nearest = null;
			float nearestDistance = float.MaxValue;
			List<Enemy> targets = getTargetable();
			for (int i = 0; i < targets.Count; i++) {
				float distance = (targets[i].Position - _position).sqrMagnitude;
				if (distance < nearestDistance) {
					nearestDistance = distance;
					nearest = targets[i];
				}
			}
			return nearest;
		}

		public Enemy GetRandomEnemy() {
			List<Enemy> targets = getTargetable();
			if (targets.Count == 0) {
				return null;
			}
			return targets[Random.Range(0, targets.Count)];
		}

		/// <summary>
		/// Health here is what is left after the damage already on its way.
		/// </summary>
		public Enemy GetEnemyWithMostHealth() {
			Enemy strongest = null;
			List<Enemy> targets = getTargetable();
			for (int i = 0; i < targets.Count; i++) {
				if (strongest == null || targets[i].Destructible.UnclampedHealth > strongest.Destructible.UnclampedHealth) {
					strongest = targets[i];
				}
			}
			return strongest;
		}

		private List<Enemy> getTargetable() {
			List<Enemy> targets = new List<Enemy>();
			for (int i = 0; i < enemies.Count; i++) {
				if (enemies[i] != null && enemies[i].IsSelectable && enemies[i].IsPlayerTargetable) {
					targets.Add(enemies[i]);
				}
			}
			return targets;
		}
	}
}
