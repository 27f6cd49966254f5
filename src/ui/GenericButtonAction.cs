/**
 * This class gives the generiocButton actions that can be called from the UI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	/// <summary>
	/// Pooled button that, on click, opens the Facebook page or one of three shops, passing Context
	/// to the shop.
	/// </summary>
	public class GenericButtonAction : MonoBehaviour, IPoolingAware
	{
		public enum ActionType
		{
			OpenFacebook,
			OpenBoostershop,
			OpenPremiumShop,
			OpenDarkMatterShop
		}
	

		public Button Button;
		public string Context;
		public ActionType Action;


		/// <summary>
		/// Pairs with Reset, so each use from the pool has exactly one click listener.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject)
		{
			Button.onClick.RemoveAllListeners();
		}

		public void Reset()
		{
			Button.onClick.AddListener(onButtonClicked);
		}

		/// <summary>
		/// Action is read at click time, so changing it after setup takes effect on the next click.
		/// </summary>
		private void onButtonClicked()
		{
			if (Action == ActionType.OpenFacebook)
			{
				FacebookHelper.OpenFacebookPage();
			}
			else if(Action == ActionType.OpenBoostershop)
			{
				ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, Context);
			}
			else if(Action == ActionType.OpenPremiumShop)
			{
				ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Premium, Context);
			}
			else if (Action == ActionType.OpenDarkMatterShop)
			{
				ShopHelper.Instance.OpenShop(ShopHelper.ShopType.DarkMatter, Context);
			}

		}
	}
}
