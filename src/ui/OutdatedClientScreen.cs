/*
 * Blocking screen for a client version too old to keep playing; its one action is an update button
 * that opens the app's store page. The back button is captured with a handler that does nothing,
 * so back presses cannot leave the screen. The update listener is added on Show, the back handler
 * on Reset, and both are removed on release.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.microfire;
using aldetor.config;
using aldetor.items;
using aldetor.statistics;
using aldetor.util;

namespace aldetor.ui
{
	public class OutdatedClientScreen : IScreen, IPoolingAware
	{
		public Button			UpdateButton;

		#region IPoolingAware implementation
		public void onObjectReleased( GameObject _releasedObject )
		{
			UpdateButton.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}
		
		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}
		
		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
		}
		#endregion

		private void onBackButton()
		{
			//we don't want to let the user exit the app
		}
		
		public override void Init( ScreenController _screenController, object _data )
		{
		}
		
		public override void Show( bool _firstTime )
		{
			UpdateButton.onClick.AddListener( onUpdateButton );
		}

		private void onUpdateButton()
		{
			// Opens the store listing through the market URL scheme.
			Application.OpenURL( "market://details?id=com.examplestudio.spaceclicker" );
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
