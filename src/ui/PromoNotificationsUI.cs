/**
 * This class is the UI for the promotions; it creates notifications based on the active promotions.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor.config;

namespace aldetor.ui
{
	/// <summary>
	/// Keeps one pooled banner per active promotion under Content; on each PromotionsUpdated it
	/// adds banners for new promotions and releases banners whose promotion is gone.
	/// </summary>
	public class PromoNotificationsUI : MonoBehaviour
	{
		public RectTransform Content;

		private Dictionary<string, GameObject> activeBanners = new Dictionary<string, GameObject>();

		private void Start()
		{
			PromotionManager.Instance.PromotionsUpdated += updatePromotions;
			// Called once so promotions that were active before subscribing are shown too.
			updatePromotions();
		}

		private void OnDestroy()
		{
			PromotionManager.Instance.PromotionsUpdated -= updatePromotions;
		}

		private void updatePromotions()
		{
			List<PromotionManager.PromotionState> states = PromotionManager.Instance.ActivePromotions;
			HashSet<string> enabledIds = new HashSet<string>();

			for (int i = 0; i < states.Count; i++)
			{
				PromotionManager.PromotionState processing = states[i];
				enabledIds.Add(processing.PromotionId);
				// Existing banners are kept, so SetPromotionState runs only when a banner is
				// created.
				if (!activeBanners.ContainsKey(processing.PromotionId))
				{
					PromotionConfig config = PromotionManager.Instance.GetById(processing.PromotionId);
					// A promotion without a config gets no banner and is tried again on the next
					// update.
					if (config != null)
					{
						Debug.Log("processing: "+config.name);

						GameObject go = PooledObjectManager.Instance.GetObject(config.Notification);
						go.transform.SetParent(Content, false);
						// New banners are placed first, so the latest shows at the top.
						go.transform.SetAsFirstSibling();

						IPromotionBannerUI banner = go.GetComponent<IPromotionBannerUI>();

						if (banner != null)
						{
							banner.SetPromotionState(processing);
						}

						// Stored under config.Id while the lookup above uses PromotionId, so the
						// two must be equal for the banner to be found again.
						activeBanners.Add(config.Id, go);
					}
				}
			}

			// Ids are collected first because the dictionary cannot be changed while its keys are
			// being enumerated.
			List<string> removeIds = new List<string>();
			foreach (string bannerid in  activeBanners.Keys )
			{
				if (!enabledIds.Contains(bannerid))
				{
					removeIds.Add(bannerid);
				}
			}

			for (int i = 0; i < removeIds.Count; i++)
			{
				string id = removeIds[i];
				GameObject go = activeBanners[id];
				activeBanners.Remove(id);
				PooledObjectManager.Instance.ReleaseObject(go);
			}
		}


	}
}
