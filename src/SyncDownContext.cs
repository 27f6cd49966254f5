/*
 * Sync screen that puts the service in exclusive mode, renews the session and pulls the savegame
 * while showing progress on LoadingBar. Only a successful pull unsubscribes, clears conflicts and
 * the queue, refreshes the data managers, returns to public mode and switches the lifecycle to
 * Boot. On failure, nothing happens here.
 */
using UnityEngine;

using aldetor;
using aldetor.savegame;
using aldetor.microfire;

namespace aldetor
{
	public class SyncDownContext : MonoBehaviour 
	{
		public LoadingBar LoadingBar;

		void Start()
		{
			this.LoadingBar.SimProgress("Please wait while syncing ...", 0.0f, 0.5f);
			
			// Exclusive
			MicroFireService.Instance.SwitchExclusiveMode();
			if(FacebookManager.Instance.IsLoggedIn)
			{
				MicroFireUserService.Instance.SetForceFacebookLogin();
			}
			
			MicroFireUserService.Instance.ClearConflict(true);
			
			// Subscribing before InvalidateSession means the handler is already in place when the
			// new session arrives.
			MicroFireUserService.Instance.SessionIdReceived += onSessionReceived;
			MicroFireUserService.Instance.InvalidateSession();
		}

		private void onSessionReceived()
		{
			// Unsubscribing first means a later session renewal does not start a second pull.
			MicroFireUserService.Instance.SessionIdReceived -= onSessionReceived;

			MicroFireSavegameService.Instance.PullCompleted += onPullCompleted;
			MicroFireSavegameService.Instance.PullProgressUpdated += onPullProgressUpdated;
			MicroFireSavegameService.Instance.SyncPull(false);
		}
		
		void onPullProgressUpdated (float _progress)
		{
			this.LoadingBar.SimProgress("Please wait while syncing ...", _progress, 0.5f);
		}
		
		void onPullCompleted (bool _success)
		{
			if(_success)
			{
				MicroFireSavegameService.Instance.PullCompleted -= onPullCompleted;
				MicroFireSavegameService.Instance.PullProgressUpdated -= onPullProgressUpdated;
				MicroFireSavegameService.Instance.ClearConflict();
				
				SaveGameManager.Instance.RefreshDataManagers();
				MicroFireService.Instance.ClearQueue();
				
				MicroFireService.Instance.SwitchPublicMode();
				
				Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Boot);
			}
		}
	}
}
