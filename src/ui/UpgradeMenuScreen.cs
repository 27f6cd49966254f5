/*
 * Pooled screen that lists upgrade entries for the missile, machine gun, hull and abilities
 * properties, all sharing one multiplier selector. Each Show releases the previous entries to the
 * pool and builds four new ones, which is why it asks for four prefetched entries. Reset hooks the
 * close and back buttons, and onObjectReleased unhooks them and releases the entries. Closing runs
 * the caller's CloseCallback once. Fading in pauses time only when the pause-in-menu setting is
 * on, but fading out always restores the normal time factor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.items;

namespace aldetor.ui
{
	public class UpgradeMenuScreen : IScreen, IPoolingAware, IPrefetchRequired
	{
		[Header("Layout")]
		public Transform Content;
		public TutorialAwareButton CloseButton;
		public UpgradeMultiplierSelection Multiplicator;
		
		[Header("Prefabs")]
		public Prefetchable UpgradePropertyEntry;
        
		Config config;
		readonly List<GameObject> currentContent = new List<GameObject>();
		
		public class Config
		{
			public Action CloseCallback;
		}
		
		void Start()
		{
		}
        
		public override void Init(ScreenController _screenController, object _data)
		{
			config = _data as Config;
		}

		public override void Show(bool _firstTime)
		{
			// Releasing the old rows first keeps repeated Show calls from stacking duplicates.
			CleanupItems();
            
			AddEntry(ShipPropertyType.Missile);
			AddEntry(ShipPropertyType.MachineGun);
			AddEntry(ShipPropertyType.Hull);
			AddEntry(ShipPropertyType.Abilities);
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			CloseButton.Clicked -= onCloseButton;
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            
			CleanupItems();
		}
		
		void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		public void Reset()
		{
			CloseButton.Clicked += onCloseButton;
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		void onBackButton()
		{
			onCloseButton(null);
		}

		void onCloseButton(TutorialAwareButton _tutorialAwareButton)
		{
			// The callback is cleared before it runs, so a back press and a close click together
			// fire it only once.
			if (config != null && config.CloseCallback!=null)
			{
				Action action = config.CloseCallback;
				config.CloseCallback=null;
				action();
			}
		}
		
		void CleanupItems()
		{
			for(int i=0; i< currentContent.Count; i++)
			{
				// Rows go back to the pool rather than being destroyed, and the list is emptied
				// afterwards so they are never released twice.
				PooledObjectManager.Instance.ReleaseObject(currentContent[i]);
			}
            
			currentContent.Clear();
		}

		void AddEntry(ShipPropertyType _type)
		{
			GameObject newEntry = PooledObjectManager.Instance.GetObject(UpgradePropertyEntry);
			
			newEntry.transform.SetParent(null, false);
			newEntry.transform.SetParent(Content, false);
            
			UpgradePropertyEntryUI entryUi = newEntry.GetComponent<UpgradePropertyEntryUI>();
			
			entryUi.SetUpgradeType(_type);
			// Every row gets the same selector, so one Factor choice applies to all four
			// properties.
			entryUi.SetMultiplicatorSelector(Multiplicator);
            
			currentContent.Add(entryUi.gameObject);
		}

		/// <summary>
		/// The count of four matches the four AddEntry calls in Show.
		/// </summary>
		public PrefetchInfo[] RequiredPrefetchables => new PrefetchInfo[] {
			new PrefetchInfo() {Prefab = UpgradePropertyEntry, Count = 4}
		};
		
		public override void FadeIn(Action _callback)
        {
			if(SettingsManager.PauseGameInMenu)
			{
				TimeManager.Instance.FadeTimeFactor(0.0f,0.3f,util.SplineEasing.CubicOut);
			}
				
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			TimeManager.Instance.FadeTimeFactor(1.0f,0.3f,util.SplineEasing.CubicOut);
			
			_callback();
		}
        
		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
