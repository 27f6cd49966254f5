/*
 * Scene-wide singleton that spawns pooled combat overlays (damage and credit numbers, enemy health
 * bars, chest effects) onto separate UI layers. World positions are turned into screen points with
 * the main camera, and each pooled object is reparented to its layer before being placed there.
 * Pools are reserved in Start; the spawned objects release themselves, texts when their animation
 * ends and health bars when their target is released.
 */
using UnityEngine;
using aldetor.util;

namespace aldetor.ui
{
	public class InGameUIController : MonoBehaviour
	{
		[Header("Target Marker")]
		public Transform TargetMarkerLayer;
		public Prefetchable CollectChestEffect;

		[Header("Damage Texts")]
		public Transform DamageTextLayer;
		public Prefetchable DamageText;
		public Prefetchable CriticalDamageText;

		[Header("Credit Texts")]
		public Transform CreditTextLayer;
		public Prefetchable CreditText;

		[Header("Health Bars")]
		public Transform HealthBarLayer;
		public Prefetchable SmallHealthBar;
		public Prefetchable BigHealthBar;

		private static InGameUIController instance;
		public static InGameUIController Instance
		{
			get
			{
				return instance;
			}
		}

		private CachedCamera cachedCamera = new CachedCamera();

		/// <summary>
		/// A second controller destroys itself and the first one stays Instance.
		/// </summary>
		private void Awake()
		{
			if (instance != null && instance != this)
			{
				Destroy(gameObject);
				return;
			}

			instance = this;
		}

		private void OnDestroy()
		{
			// Only the registered instance clears the static reference, so a destroyed duplicate
			// leaves it intact.
			if (instance != null && instance.GetInstanceID() == GetInstanceID())
			{
				instance = null;
			}
		}

		private void Start()
		{
			// Pool sizes reserved up front: 16 each for both damage texts, credit texts and small
			// bars, 4 big bars, 2 chest effects.
			PooledObjectManager.Instance.Require(DamageText, 16);
			PooledObjectManager.Instance.Require(CriticalDamageText, 16);
			PooledObjectManager.Instance.Require(CreditText, 16);
			PooledObjectManager.Instance.Require(SmallHealthBar, 16);
			PooledObjectManager.Instance.Require(BigHealthBar, 4);
			PooledObjectManager.Instance.Require(CollectChestEffect, 2);

		}

		public void AddTargetMarker(Transform _transform)
		{
			_transform.SetParent(TargetMarkerLayer, false);
		}

		public void ShowCollectChestEffect(Vector3 _position)
		{
			Vector3 pointOnScreen = cachedCamera.Main.WorldToScreenPoint(_position);
			GameObject prefab = PooledObjectManager.Instance.GetObject(CollectChestEffect, Vector3.zero , Quaternion.identity);
			// Parented with worldPositionStays false, then the screen point is assigned as its
			// position.
			prefab.transform.SetParent(TargetMarkerLayer, false);
			prefab.transform.position = pointOnScreen;
		}

		public void AddDamageText(Vector3 _position, double _value, bool _isCrit)
		{
			if (SettingsManager.DisableDamageNumbers)
            {
				return;
            }
			// Offset by exactly 3 world units in a random direction so overlapping hits spread
			// apart; credit texts use 2.
			Vector3 pointOnScreen = cachedCamera.Main.WorldToScreenPoint(_position + 3f * Random.onUnitSphere);
			GameObject prefab;
			if (_isCrit)
			{
				prefab = PooledObjectManager.Instance.GetObject(CriticalDamageText, Vector3.zero, Quaternion.identity);
			}
			else
			{
				prefab = PooledObjectManager.Instance.GetObject(DamageText, Vector3.zero , Quaternion.identity);
			}
			prefab.transform.SetParent(DamageTextLayer, false);
			prefab.transform.position = pointOnScreen;
			// Both damage prefabs must carry a DamageText component, since it is fetched from
			// either one.
			DamageText dt = prefab.GetComponent<DamageText>();
			dt.SetDamage(_value);
		}

		public void AddCreditText(Vector3 _position, double _value)
		{
			// Credit texts follow the same setting as damage numbers.
			if (SettingsManager.DisableDamageNumbers)
            {
				return;
            }
			// Values below 1, e.g. 0.6 credits, show no text.
			if (_value >= 1)
			{
				Vector3 pointOnScreen = cachedCamera.Main.WorldToScreenPoint(_position + 2f * Random.onUnitSphere);
				GameObject prefab = PooledObjectManager.Instance.GetObject(CreditText, Vector3.zero , Quaternion.identity);
				prefab.transform.SetParent(CreditTextLayer, false);
				prefab.transform.position = pointOnScreen;
				CreditText dt = prefab.GetComponent<CreditText>();
				dt.SetCredits(_value);
			}
		}


		public void AddEnemyHealthBar(Enemy _enemy)
		{
			Destructible destructible = _enemy.GetComponent<Destructible>();

			// Enemies without a Destructible get no bar; its BigHealthBar flag chooses the larger
			// prefab.
			if (destructible)
			{
				GameObject prefab;
				if (destructible.BigHealthBar)
				{
					prefab = PooledObjectManager.Instance.GetObject(BigHealthBar, Vector3.zero , Quaternion.identity);
				}
				else
				{
					prefab = PooledObjectManager.Instance.GetObject(SmallHealthBar, Vector3.zero , Quaternion.identity);
				}
				prefab.transform.SetParent(HealthBarLayer, false);
				EnemyHealthUI ehUI = prefab.GetComponent<EnemyHealthUI>();
				ehUI.SetTarget(destructible);
			}
		}
	}
}
