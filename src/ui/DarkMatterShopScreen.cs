/*
 * Full screen that holds the dark matter shop and the promotion banners for that shop. Init hands
 * the screen controller to the embedded DarkMatterShopUI. Reset subscribes to promotion updates
 * and the back button and syncs the banners at once. Show wires the click catcher, which, like the
 * back button, closes the screen by calling the caller's EndedCallback once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using aldetor.util;
using aldetor.balancing;
using aldetor.config;

namespace aldetor.ui {
	public class DarkMatterShopScreen : IScreen, IPoolingAware {
		public class Config {
			public Action EndedCallback;
		}

		public Button ClickCatcher;

		public RectTransform Content;

		public DarkMatterShopUI DarkMatterShop;

		private Config config;

		/// <summary>
		/// Banner objects keyed by promotion id, so each active promotion gets a single banner.
		/// </summary>
		private Dictionary<string, GameObject> activeBanners = new Dictionary<string, GameObject>();

		public void onObjectReleased (GameObject _releasedObject) {
			ClickCatcher.onClick.RemoveAllListeners ();
			PromotionManager.Instance.PromotionsUpdated -= checkPromotions;
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		void OnDestroy() {
			PromotionManager.Instance.PromotionsUpdated -= checkPromotions;
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}
			
		public void Reset() {
			PromotionManager.Instance.PromotionsUpdated += checkPromotions;
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

			checkPromotions();
		}

		void onBackButton() {
			onClickCatcher ();
		}

		/// <summary>
		/// Syncs the banners to the active promotions. With active {A, B} and banners {B, C}, a
		/// banner for A is spawned and C's banner goes back to the pool.
		/// </summary>
		void checkPromotions() {
			List<PromotionManager.PromotionState> active = PromotionManager.Instance.GetByShopType(ShopHelper.ShopType.DarkMatter);

			HashSet<string> found = new HashSet<string>();
            // spawn new banners
			for(int i = 0; i < active.Count; i++) {
				PromotionManager.PromotionState state = active[i];

				found.Add(state.PromotionId);

				if(!this.activeBanners.ContainsKey(state.PromotionId)) {
					PromotionConfig config = PromotionManager.Instance.GetById(state.PromotionId);

					GameObject prefab = PooledObjectManager.Instance.GetObject(config.PromoBanner);
					prefab.transform.SetParent(Content, false);
					// Places the new banner first among Content's children.
					prefab.transform.SetAsFirstSibling();

					IPromotionBannerUI banner = prefab.GetComponent<IPromotionBannerUI>();
					if(banner != null ) {
						banner.SetPromotionState(state);
					}


					this.activeBanners.Add(config.Id, prefab.gameObject);
				}
			}

			// Keys are gathered first because the dictionary cannot be changed while its keys are
			// being enumerated.
			List<string> toRemove = new List<string>();

            // remove not found banners
			foreach(string active_key in this.activeBanners.Keys) {
				if(!found.Contains(active_key)) {
					toRemove.Add(active_key);
				}
			}

			for(int i = 0; i < toRemove.Count; i++) {
				string key = toRemove[i];
				GameObject prefab = this.activeBanners[key];
				this.activeBanners.Remove(key);

				PooledObjectManager.Instance.ReleaseObject(prefab);
			}
		}

		public override void Init (ScreenController _screenController, object _data) {
			this.config = _data as Config;

			DarkMatterShop.SetScreenController(_screenController);
		}

		public override void Show (bool _firstTime) {
			ClickCatcher.onClick.AddListener (onClickCatcher);

			
		}

		void onClickCatcher() {
			// Closing is refused while the tutorial disallows the click catcher. The callback is
			// nulled before it runs, so it fires only once.
			if(TutorialManager.Instance.IsButtonAllowed("ClickCatcher") && this.config != null && this.config.EndedCallback != null) {
				Action callback = this.config.EndedCallback;
				this.config.EndedCallback = null;
				callback();
			}
		}

		public override void FadeIn(Action _callback) {
			_callback();
		}

		public override void FadeOut(Action _callback) {
			_callback();
		}

		public override SerializableData Serialize () {
			return new SerializableData(1);
		}

		public override void Deserialize (SerializableData _data) {
			
		} 
	}
}
