/*
 * Shows a read-only summary of the player's boosts. For each of six stats it shows the boost as a
 * percentage and the number of permanent boosts owned, plus the ascension count. Init fills every
 * label from BoostManager and wires the full-screen click catcher. A tap or the back button runs
 * the Config's close callback once. Reset, called when the pooled screen is reused, clears the old
 * config and registers the back handler. onObjectReleased undoes the listener and back handler, so
 * a reused instance carries no stale wiring.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.items;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
	public class BoosterInfoScreen : IScreen, IPoolingAware
	{
		/// <summary>
		/// Passed in as Init's data; CloseCallback is set to null after its first invocation.
		/// </summary>
		public class Config
		{
			public System.Action CloseCallback;

		}

		public Text			MgValue;
		public Text			MgCount;
		public Text			MissileValue;
		public Text			MisileCount;
		public Text			ShieldValue;
		public Text			ShieldCount;
		public Text			AbilityValue;
		public Text			AbilityCount;
		public Text			CreditsValue;
		public Text			CreditsCount;
		public Text			DarkMatterValue;
		public Text			DarkMatterCount;
		public Text			AscensionCount;
		public Button		ClickCatcher;
		
		private Config		config;

		#region IPoolingAware implementation
		
		public void onObjectReleased( GameObject _releasedObject )
		{
			ClickCatcher.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}
		
		/// <summary>
		/// Also unregisters here because a destroyed screen may never pass through
		/// onObjectReleased, and the back handler would otherwise stay registered.
		/// </summary>
		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}

		public void Reset()
		{
			// Drops the previous owner's config; until Init supplies a new one, a tap or back
			// press does nothing.
			config = null;
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
		}
		#endregion

		private void onBackButton()
		{
			onClickCatcher();
		}

		public override void Init( ScreenController screenController, object _data )
		{
			// Data that is null or not a Config leaves config null, and then closing never fires a
			// callback.
			config = _data as Config;

			// The boosted value is treated as a multiplier: subtracting 1 and scaling by 100 gives
			// the bonus, so 1.25 becomes "+25%" and 1.0 becomes "+0%".
			MgValue.text = "+" + GameUtil.DoubleToFormatedString(((BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage, true) - 1) * 100)) + "%";
			MissileValue.text = "+" + GameUtil.DoubleToFormatedString(((BoostManager.Instance.GetBoostedValue(BoostQueryType.MissileDamage, true) - 1) * 100)) + "%";
			ShieldValue.text = "+" + GameUtil.DoubleToFormatedString(((BoostManager.Instance.GetBoostedValue(BoostQueryType.Hull, true) - 1) * 100)) + "%";
			AbilityValue.text = "+" + GameUtil.DoubleToFormatedString(((BoostManager.Instance.GetBoostedValue(BoostQueryType.AbilityValue, true) - 1) * 100)) + "%";
			CreditsValue.text = "+" + GameUtil.DoubleToFormatedString(((BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel, true) - 1) * 100)) + "%";
			DarkMatterValue.text = "+" + GameUtil.DoubleToFormatedString(((BoostManager.Instance.GetBoostedValue(BoostQueryType.DarkMatter, true) - 1) * 100)) + "%";
			MgCount.text = "x"+GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount( BoostType.MachineGunDamageInc ));
			MisileCount.text = "x"+GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount( BoostType.MissileDamageInc ));
			ShieldCount.text = "x"+GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount( BoostType.HullInc ));
			AbilityCount.text = "x"+GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount( BoostType.AbilityValueInc ));
			CreditsCount.text = "x"+GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount( BoostType.CreditsDropInc ));
			DarkMatterCount.text = "x"+GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount( BoostType.DarkMatterDropInc ));
			// Ascensions is appended as it is, without the number formatting used for the boost
			// counts.
			AscensionCount.text = "x"+GameProgressManager.Instance.Ascensions;
			// Removed again in onObjectReleased when the screen goes back to the pool.
			ClickCatcher.onClick.AddListener( onClickCatcher );
		}
		
		
		private void onClickCatcher()
		{
			if( config != null && config.CloseCallback != null )
			{
				// The callback is taken and cleared before it runs, so a second tap, a back press
				// or a re-entrant call during the callback finds null and does nothing.
				System.Action callback = config.CloseCallback;
				config.CloseCallback = null;
				
				callback();
			}
		}
		
		public override void Show( bool _firstTime )
		{
		}
		
		/// <summary>
		/// No animation: the callback runs at once, so the caller continues immediately.
		/// </summary>
		public override void FadeIn( System.Action _callback )
		{
			_callback();
		}
		
		public override void FadeOut( System.Action _callback )
		{
			_callback();
		}

		public override SerializableData Serialize()
		{
			return new SerializableData( 1 );
		}
		
		public override void Deserialize( SerializableData _data )
		{
		}

	}
}
