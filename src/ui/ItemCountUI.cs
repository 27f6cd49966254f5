/*
 * Keeps a text label showing the wallet's count of one item type. It is set in Start and refreshed
 * every frame in Update.
 */
using UnityEngine;
using aldetor.items;

namespace aldetor.ui
{
	public class ItemCountUI : MonoBehaviour 
	{
		public ItemType Item;
		public LocalizableText Text;

		private void Start()
		{
			Text.SetText (WalletManager.Instance.GetItemCount (Item));
		}
		private void Update()
		{
			Text.SetText (WalletManager.Instance.GetItemCount (Item));
		}
	}
}
