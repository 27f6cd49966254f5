/*
 * Runs a timed hyperdrive. Starting it adds temporary damage and credit boosts, speeds up the
 * background, shows speedlines, starts a missile storm and, outside boss fights, kills the active
 * command group. While it is active outside boss fights and cutscenes, Update simulates kills
 * every 0.1 s from the ship's DPS and pays out their credits. The timer counts down outside
 * cutscenes and then calls StopHyperDrive, which reverses each effect. SetLevelContext must run
 * before a stop or sector completion.
 */
using UnityEngine;
using aldetor.balancing;

namespace aldetor {
	public class HyperDriveContext : MonoBehaviour {
		public System.Collections.Generic.List<Prefetchable> Explosions = new System.Collections.Generic.List<aldetor.Prefetchable>();
		public float Duration;
		private bool isActive;
		private LevelContext levelContext;
		private float timeLeft;
		private float elapsedTime;
		/// <summary>
		/// Fractional kill progress; whole kills are taken out as they accumulate.
		/// </summary>
		private double killedEnemies = 0.0;

		public bool Active { get { return isActive; } }
		/// <summary>
		/// Runs from 1 at the start down toward 0.
		/// </summary>
		public float Progress { get { return timeLeft / this.Duration; } }
		public float SecondsLeft { get { return timeLeft; } }

		public void SetLevelContext(LevelContext _levelCtx) {
			levelContext = _levelCtx;
		}

		public void StartHyperDrive() {
			isActive = true;
			// Stop removes these boosts with the same value, 1.0, so the two calls must stay
			// matched.
			BoostManager.Instance.AddTemporaryMultiplicatorBoost(BoostType.WeaponDamageInc, 1.0);
			BoostManager.Instance.AddTemporaryMultiplicatorBoost(BoostType.CreditsDropInc, 1.0);
			LevelBackgroundManager.Instance.SetSpeedFactor(5.0f);
			Hyperspeed.SpeedlinesInstance.FadeIn();

			statistics.SectorStatistics.Instance.CountMissileStorm();

			timeLeft = Duration;
			ShipManager.Instance.PlayerShip.MissileLauncher.StartMissileStorm();
			if (!GameProgressManager.Instance.IsBossFightInProgress) {
				CommandGroupManager.Instance.KillActiveGroup(() => { });
			}
		}

		public void StopHyperDrive() {
			isActive = false;
			BoostManager.Instance.RemoveTemporaryMultiplicatorBoost(BoostType.WeaponDamageInc, 1.0);
			BoostManager.Instance.RemoveTemporaryMultiplicatorBoost(BoostType.CreditsDropInc, 1.0);
			LevelBackgroundManager.Instance.SetSpeedFactor(1.0f);
			Hyperspeed.SpeedlinesInstance.FadeOut();
			ShipManager.Instance.PlayerShip.MissileLauncher.StopMissileStorm();
			if (!GameProgressManager.Instance.IsBossFightInProgress) {
				levelContext.TriggerDefaultBehaviour();
			}
		}

		void Update() {
			if (isActive) {
				if (!GameProgressManager.Instance.IsBossFightInProgress && !TimeManager.CutsceneActive) {
					elapsedTime += TimeManager.DeltaTime;
					if (elapsedTime > 0.1f) {
						// Example: 500 DPS gives 50 damage per 0.1 s tick; against enemies with
						// 200 health that is 0.25 kills per tick. Progress is capped at 1 kill per
						// tick.
						double hps = 0.1 * ShipManager.Instance.CurrentDPS;
						double enemyHp = SectorBalancing.Instance.GetEnemyHealth(GameProgressManager.Instance.CurrentSector);
						killedEnemies += System.Math.Min(1.0, hps / enemyHp);

						if (killedEnemies >= 1.0) {
							int leftEnemies = (int)System.Math.Truncate(killedEnemies);
							killedEnemies -= leftEnemies;
							// Capped so the kill count never exceeds the enemies left in the
							// sector.
							leftEnemies = System.Math.Min(leftEnemies, GameProgressManager.Instance.LeftEnemiesInSector);
							GameProgressManager.Instance.IncrementKilledEnemy(leftEnemies);

							// Uses the sector credits and the boost only, with no per-enemy
							// CreditsFactor. Explosions needs at least one entry for the pick
							// below.
							double reward = leftEnemies * SectorBalancing.Instance.GetEnemyCredits(GameProgressManager.Instance.CurrentSector)
								* BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel);
							WalletManager.Instance.AddCredits(reward);

							Prefetchable explosion = Explosions[Random.Range(0, Explosions.Count)];
							// Random point in the play area: x from -25 to 25, z from 10 to 50, at
							// height 0.
							float x = Random.Range(-25.0f, 25.0f);
							float y = Random.Range(10.0f, 50.0f);
							PooledObjectManager.Instance.GetObject(explosion, new Vector3(x, 0.0f, y), Quaternion.identity);
						}
						// Keeps the remainder, but at most one tick runs per frame even when more
						// than 0.2 s has built up.
						elapsedTime -= 0.1f;
					}
					if (GameProgressManager.Instance.SectorCompleted) {
						levelContext.TriggerDefaultBehaviour();
					}
				}
				// The countdown pauses only during cutscenes; boss fights stop kills but not the
				// timer.
				if (!TimeManager.CutsceneActive) {
					timeLeft -= TimeManager.DeltaTime;
					if (timeLeft < 0.0f) {
						StopHyperDrive();
					}
				}
			}
		}
	}
}
