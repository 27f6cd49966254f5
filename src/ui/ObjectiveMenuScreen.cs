/*
 * Lists three objectives, indices 0 to 2 from ObjectivesManager, as pooled entry objects under
 * Content. Show rebuilds the list from scratch. When an entry reports its reward taken, that entry
 * is released and replaced in place by a fresh entry for the same index, keeping the order. Each
 * entry's RewardTaken subscription is tracked through currentContent, so cleanupItems can detach
 * and release all of them on Show and on release. Fading in can pause game time through
 * TimeManager, and fading out restores it.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor.objectives;

namespace aldetor.ui
{
	public class ObjectiveMenuScreen : IScreen, IPoolingAware
	{
		public class Config
		{
			public System.Action	CloseCallback;
		}

		public TutorialAwareButton	CloseButton;
		
		public Prefetchable			Entry;
		public Transform			Content;
		
		private Config				config;

		/// <summary>
		/// Entry objects in display order; a position in this list is also the objective index,
		/// which onRewardTaken relies on when refreshing a slot.
		/// </summary>
		private readonly List<GameObject>	currentContent = new List<GameObject>();

		#region IPoolingAware implementation
		
		public void onObjectReleased( GameObject _releasedObject )
		{
			CloseButton.Clicked -= onCloseButton;
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
			cleanupItems();
		}
		
		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}
		
		public void Reset()
		{
			CloseButton.Clicked += onCloseButton;
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
		}
		
		#endregion

		private void onBackButton()
		{
			// The back button has no button instance to report, so null is passed.
			onCloseButton( null );
		}

		private void onCloseButton( TutorialAwareButton _tutorialAwareButton )
		{
			if( config != null && config.CloseCallback != null )
			{
				System.Action callback = config.CloseCallback;
				config.CloseCallback = null;
				
				callback();
			}
		}
		
		public override void Init( ScreenController _screenController, object _data )
		{
			config = _data as Config;
		}
		
		public override void Show( bool _firstTime )
		{
			cleanupItems();
			for( int i = 0; i < 3; i++ )
			{
				addEntry( ObjectivesManager.Instance.GetStatusForObjective( i ) );
			}
		}


		private ObjectiveMenuEntryUI createEntry( ObjectiveState _status )
		{
			GameObject entryObject = PooledObjectManager.Instance.GetObject( Entry );
			// Detaching first makes the reparent append the entry as Content's last child, even if
			// the pooled object was still a child of Content.
			entryObject.transform.SetParent( null, false );
			entryObject.transform.SetParent( Content, false );
			
			ObjectiveMenuEntryUI objAttributeEntry = entryObject.GetComponent<ObjectiveMenuEntryUI>();
			objAttributeEntry.SetStatus( _status );
			return objAttributeEntry;
		}

		private void addEntry( ObjectiveState _status )
		{
			ObjectiveMenuEntryUI objAttributeEntry = createEntry( _status );
			currentContent.Add( objAttributeEntry.gameObject );
			objAttributeEntry.RewardTaken += onRewardTaken;
		}
		
		private void onRewardTaken( ObjectiveMenuEntryUI _objectiveMenuEntryUi )
		{
			// Entries not in the list, such as ones already replaced, give -1 and are ignored.
			int index = currentContent.IndexOf( _objectiveMenuEntryUi.gameObject );
			if( index >= 0 )
			{
				_objectiveMenuEntryUi.RewardTaken -= onRewardTaken;
				currentContent.RemoveAt( index );
				PooledObjectManager.Instance.ReleaseObject( _objectiveMenuEntryUi.gameObject );
			
				// The list position serves as the objective index, so slot 1 asks the manager for
				// objective 1 again and gets its updated state.
				ObjectiveState objStatus = ObjectivesManager.Instance.GetStatusForObjective( index );
				ObjectiveMenuEntryUI shipAttributeEntry = createEntry( objStatus );
				currentContent.Insert( index, shipAttributeEntry.gameObject );
				// Keeps the replacement at the same visual position as the released entry.
				shipAttributeEntry.transform.SetSiblingIndex( index );
				shipAttributeEntry.RewardTaken += onRewardTaken;
			}
		}

		private void cleanupItems()
		{
			for (int i = 0; i < currentContent.Count; i++)
			{
				ObjectiveMenuEntryUI shipAttributeEntry = currentContent[i].GetComponent<ObjectiveMenuEntryUI>();

				if( shipAttributeEntry != null )
				{
					shipAttributeEntry.RewardTaken -= onRewardTaken;
				}

				PooledObjectManager.Instance.ReleaseObject( currentContent[i] );
			}

			currentContent.Clear();
		}

		public PrefetchInfo[]	RequiredPrefetchables
		{
			// Asks for four pooled instances of the Entry prefab to be prefetched.
			get { return new PrefetchInfo[]{ new PrefetchInfo(){ Prefab = Entry, Count = 4 }}; }
		}

		public override void FadeIn( System.Action _callback )
		{
			if( SettingsManager.PauseGameInMenu )
			{
				// The time factor eases to 0 over 0.3 with cubic-out easing, and the callback
				// still runs at once rather than after the fade.
				TimeManager.Instance.FadeTimeFactor( 0.0f, 0.3f, util.SplineEasing.CubicOut );
			}
			_callback();
		}
		
		public override void FadeOut( System.Action _callback )
		{
			// Restores the time factor to 1 in every case, whether or not FadeIn paused it.
			TimeManager.Instance.FadeTimeFactor( 1.0f, 0.3f, util.SplineEasing.CubicOut );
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
