/*
 * Boss weapon that spawns a pooled BombVisualization at the boss. Each time the visual raises
 * Damage, it hits the player ship for damage × Factor and spawns an optional explosion on it,
 * while speed, target and crit settings are ignored.
 */
using UnityEngine;

using aldetor;

namespace aldetor
{
	public class Boss_Bomb : Weapon
	{
		public Prefetchable Visualization;
		public Prefetchable OnHitExplosion;
		public double Factor = 30.0;
		
		private double damage;

		private BombVisualization bombVisual;

		void Awake()
		{
		}
		
		public override void SetSpeedFactor(double _speedFactor)
		{
		}
		
		public override void SetDamage(double _damage)
		{
			damage = _damage;
		}
		
		public override void SetDPS(double _dps)
		{
			// This shares one field with SetDamage, so whichever is called last wins.
			damage = _dps;
		}

		public override void SetTarget(Destructible _target)
		{
		}

		public override double GetDefaultCritChance()
		{
			return 0.0;
		}
		
		public override double GetDefaultCritFactor()
		{
			return 0.0;
		}
		
		public override void SetCritStats(double _chance, double _factor)
		{
		}

        public override void SetBoost(bool _val)
        {
        }

		public override void ActivateWeapon()
		{
			// Detaches from a visual that is still playing, so its later events no longer reach
			// this weapon once a new bomb starts.
			if (bombVisual != null)
			{
				bombVisual.Damage -= onBombDamage;
				bombVisual.Ended -= onVisualEnded;
			}

			GameObject _bomb = PooledObjectManager.Instance.GetObject(Visualization, transform.position, Quaternion.identity);
			bombVisual = _bomb.GetComponent<BombVisualization>();

			bombVisual.Damage += onBombDamage;
			bombVisual.Ended += onVisualEnded;
			bombVisual.Activate();
		}

		private void onVisualEnded()
		{
			bombVisual.Damage -= onBombDamage;
			bombVisual.Ended -= onVisualEnded;
			bombVisual = null;
		}

		private void onBombDamage()
		{
			PlayerShip _player = ShipManager.Instance.PlayerShip;

			if (_player != null)
			{
				// With damage 2 and Factor 30, the player takes 60.
				_player.Destructible.AddDamage(this.damage * Factor, WeaponType.Projectile, false, false);

				if (OnHitExplosion != null)
					PooledObjectManager.Instance.GetObject(OnHitExplosion, _player.transform.position, Quaternion.identity);
			}
		}

		public override void DeactivateWeapon()
		{
		}
	}
}
