/*
 * Debug-only control that jumps to the end of the sector on a button click or when J is pressed.
 * It destroys itself when the debug UI is off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.debug {
	[ RequireComponent( typeof( Button ) ) ]
	public class SkipSectorButton : MonoBehaviour {

		private Button button;

		void Awake() {
			if (!ClientInfoManager.Instance.ShowDebugUI) {
				Destroy( this.gameObject );	
				return;
			}           
			button = GetComponent<Button>();
		}

		void Start() {
			button.onClick.AddListener( onButton );
		}

		void Update() {
			if ( Input.GetKeyDown( KeyCode.J ) ) {
				LevelContext.Instance.CheatToSectorEnd();
			}
		}
		
		void onButton() {
			LevelContext.Instance.CheatToSectorEnd();
		}
	}
}
