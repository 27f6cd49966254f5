 /*
  * Pooled health and shield bars that follow a Destructible on screen. SetTarget subscribes to its
  * damage, release and shield events: damage updates the health bar and fades it in, shield
  * changes fade the shield bar in or out, and release unsubscribes and returns this object to the
  * pool. Reset hides both bars before reuse.
  */
 using UnityEngine;
 using aldetor.util;
 using UnityEngine.UI;

 namespace aldetor.ui
 {
	public class EnemyHealthUI : MonoBehaviour, IPoolingAware
	{
		public ProgressBar ProgressBar;
		public ProgressBar ShieldBar;
		public CanvasGroup Canvas;
		public CanvasGroup ShieldCanvas;

		private Destructible target;
		private ValueEasing alphaEasing;
		private ValueEasing shieldAlphaEasing;

		private CachedCamera cachedCamera = new CachedCamera();

		private void Awake()
		{
		}

		public void SetTarget(Destructible _target)
		{
			target = _target;
			target.DamageReceived += onDamage;
			target.ObjectReleased += onObjrectReleased;
			target.ShieldStatusChanged += onShieldStatusChanged;
			// Placed now rather than waiting for the next Update.
			transform.position = cachedCamera.Main.WorldToScreenPoint(target.ColliderPosition);
		}

		/// <summary>
		/// Capacity updates are subscribed only while the shield is up and dropped when it goes
		/// down.
		/// </summary>
		private void onShieldStatusChanged(IShield _shield, bool _state)
		{
			if (_state)
			{
				shieldAlphaEasing = new ValueEasing(0f, 1f, 0.3f, SplineEasing.Linear);
				_shield.CapacityUsed += onshieldCapacityUsed;
			}
			else
			{
				_shield.CapacityUsed -= onshieldCapacityUsed;
				shieldAlphaEasing = new ValueEasing(1f, 0f, 0.3f, SplineEasing.Linear);
			}
		}

		private void onshieldCapacityUsed(IShield _shield)
		{
			ShieldBar.SetProgress(_shield.CapacityPercentage);
		}

		private void onObjrectReleased(Destructible _destructible)
		{
			if (target)
			{
				target.DamageReceived -= onDamage;
				target.ObjectReleased -= onObjrectReleased;
				target.ShieldStatusChanged -= onShieldStatusChanged;
				target = null;
			}
			PooledObjectManager.Instance.ReleaseObject(gameObject);
		}

		private void onDamage()
		{
			ProgressBar.SetProgress(target.HealthPercentage);
			// The fade-in starts only from fully hidden, so the bar stays invisible until the
			// first damage.
			if (Canvas.alpha <= 0f)
			{
				alphaEasing = new ValueEasing(0f, 1f, 0.3f, SplineEasing.Linear);
			}
		}

		/// <summary>
		/// Easings advance by frame time and are dropped once finished, e.g. a 0.3 s fade at 60 fps
		/// takes about 18 frames.
		/// </summary>
		private void Update()
		{
			if (target)
			{
				transform.position = cachedCamera.Main.WorldToScreenPoint(target.ColliderPosition);
			}

			if (alphaEasing != null)
			{
				alphaEasing.Increase(Time.deltaTime);
				Canvas.alpha = alphaEasing.Current;
				if (alphaEasing.EndReached)
				{
					alphaEasing = null;
				}
			}

			if (shieldAlphaEasing != null)
			{
				shieldAlphaEasing.Increase(Time.deltaTime);
				ShieldCanvas.alpha = shieldAlphaEasing.Current;
				if (shieldAlphaEasing.EndReached)
				{
					shieldAlphaEasing = null;
				}
			}
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
		}

		/// <summary>
		/// Prepares a pooled bar for reuse: both canvases hidden and health full.
		/// </summary>
		public void Reset()
		{
			Canvas.alpha = 0f;
			ShieldCanvas.alpha = 0f;
			alphaEasing = null;
			ProgressBar.Reset(1f);
			target = null;
		}
	}
}
