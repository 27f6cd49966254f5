/*
 * Hosts the booster shop and keeps its promotion banners in step with PromotionManager. Reset
 * subscribes to PromotionsUpdated and runs an initial sync, while release and destruction
 * unsubscribe. Each sync adds pooled banner objects for new booster-shop promotions and returns
 * banners whose promotions are gone to the pool. A tap or the back button runs the Config's
 * EndedCallback once, but only if the tutorial allows the click catcher.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using aldetor.config;

namespace aldetor.ui
{
	public class BoosterShopScreen : IScreen, IPoolingAware
	{
		public class Config
		{
			public System.Action EndedCallback;
		}
		
		public RectTransform	Content;
		public Button			ClickCatcher;
		private Config			config;

		/// <summary>
		/// Banner objects this screen has placed under Content, keyed by promotion id; the only
		/// record of which pooled banners it must release.
		/// </summary>
		private Dictionary<string, GameObject>	activeBanners = new Dictionary<string, GameObject>();

		#region IPoolingAware implementation
		
		public void onObjectReleased( GameObject _releasedObject )
		{
			ClickCatcher.onClick.RemoveAllListeners();
			PromotionManager.Instance.PromotionsUpdated -= checkPromotions;
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}
		
		private void OnDestroy()
		{
			PromotionManager.Instance.PromotionsUpdated -= checkPromotions;
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}

		public void Reset()
		{
			PromotionManager.Instance.PromotionsUpdated += checkPromotions;
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
			checkPromotions();
		}
		#endregion

		private void onBackButton()
		{
			onClickCatcher();
		}

		private void checkPromotions()
		{
			var bannerList = PromotionManager.Instance.GetByShopType( ShopHelper.ShopType.Booster );

			HashSet<string> activeIds = new HashSet<string>();
			for (int i = 0; i < bannerList.Count; ++i)
			{
				var currentPromotion = bannerList[i];
				activeIds.Add( currentPromotion.PromotionId );
				// Banners that already exist are left untouched, so only promotions seen for the
				// first time create objects.
				if( !activeBanners.ContainsKey( currentPromotion.PromotionId ) )
				{
					var config = PromotionManager.Instance.GetById(currentPromotion.PromotionId);
					GameObject go = PooledObjectManager.Instance.GetObject( config.PromoBanner );
					go.transform.SetParent( Content, false );
					// New banners go to the top of Content, above those added earlier.
					go.transform.SetAsFirstSibling();
					
					IPromotionBannerUI ui = go.GetComponent<IPromotionBannerUI>();
					if( ui != null )
					{
						ui.SetPromotionState( currentPromotion );
					}
					
					activeBanners.Add( config.Id, go );
				}
			}

			// Stale ids are collected first because removing entries from the dictionary while
			// enumerating it with foreach would throw.
			List<string> idsToRemove = new List<string>();
			foreach( var idInfo in activeBanners )
			{
				if( !activeIds.Contains( idInfo.Key ) )
				{
					idsToRemove.Add( idInfo.Key );
				}
			}

			for (int i = 0; i < idsToRemove.Count; ++i)
			{
				string id = idsToRemove[i];
				GameObject go = activeBanners[id];
				activeBanners.Remove( id );
				PooledObjectManager.Instance.ReleaseObject( go );
			}
		}

		public override void Init( ScreenController _screenController, object _data )
		{
			config = _data as Config;
		}
		
		public override void Show( bool _firstTime )
		{
			// The click listener is attached on Show rather than Init; onObjectReleased removes
			// it.
			ClickCatcher.onClick.AddListener( onClickCatcher );
		}
		
		private void onClickCatcher()
		{
			// While the tutorial blocks the "ClickCatcher" button, taps and back presses are
			// ignored and the callback stays pending for a later attempt.
			if( TutorialManager.Instance.IsButtonAllowed( "ClickCatcher" )  && config != null && config.EndedCallback != null )
			{
				System.Action callback = config.EndedCallback;
				config.EndedCallback = null;
				
				callback();
			}
		}
		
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
