/*
 * Three-way toggle that sets the upgrade multiplier Factor to 1, 5 or 10, disables the button for
 * the current choice and raises MultiplicatorChanged on every selection, including the default
 * one. Reset subscribes the buttons and reselects 1, and onObjectReleased unsubscribes them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class UpgradeMultiplierSelection : MonoBehaviour, IPoolingAware
	{
		public TutorialAwareButton Button1;
		public TutorialAwareButton Button5;
		public TutorialAwareButton Button10;
		
		public event Action MultiplicatorChanged;
		
		/// <summary>
		/// Stays 0 until Start or Reset selects 1, so anything reading it earlier gets 0.
		/// </summary>
		int factor;
        
		public int Factor => factor;
		
		void Start()
		{
			onButton1(Button1);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Button1.Clicked -= onButton1;
			Button5.Clicked -= onButton5;
			Button10.Clicked -= onButton10;
		}

		public void Reset()
		{
			Button1.Clicked += onButton1;
			Button5.Clicked += onButton5;
			Button10.Clicked += onButton10;
            
			onButton1(Button1);
		}
		
		void notify()
		{
			// Raised even when the same factor is chosen again, for example when Start follows
			// Reset.
			if(MultiplicatorChanged!=null)
			{
				MultiplicatorChanged();
			}
		}
		
		void onButton1(TutorialAwareButton _tutorialAwareButton)
		{
			Button1.Button.interactable=false;
			Button5.Button.interactable=true;
			Button10.Button.interactable=true;
			
			factor = 1;
			notify();
		}
        
		void onButton5(TutorialAwareButton _tutorialAwareButton)
		{
			Button1.Button.interactable=true;
			Button5.Button.interactable=false;
			Button10.Button.interactable=true;
			
			factor = 5;
			notify();
		}
        
		void onButton10(TutorialAwareButton _tutorialAwareButton)
		{
			Button1.Button.interactable=true;
			Button5.Button.interactable=true;
			Button10.Button.interactable=false;
			
			factor = 10;
			notify();
		}

	}
}
