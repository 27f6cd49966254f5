/*
 * Abstract base for shop item views, exposing a buy event that carries the item's config, plus
 * Show and Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;
using System;

namespace aldetor.ui
{
	public abstract class IShopItemUI : MonoBehaviour 
	{
		public abstract event Action<ShopItemConfig> ItemBuyed;
		public abstract void Show();
		public abstract void Hide();
	}

}
