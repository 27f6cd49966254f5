/*
 * Shows the number of frames counted in each second of elapsed time on a debug Text label. It
 * removes itself when the debug UI is off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.debug { 
	[RequireComponent(typeof(Text))]
	[DisallowMultipleComponent]
	
	public class FpsDisplay  : MonoBehaviour {
		Text label;
		int frameCount=0;
		float elapsedTime=0;
		void Start() {

			if (!ClientInfoManager.Instance.ShowDebugUI) {
				Destroy(this.gameObject);
				return;
			}

			label = GetComponent<Text>();
			if (label == null) {
				Debug.LogError("FPS Display needs a Text Component", this.gameObject);
			}
		}

		
		void Update() {
			elapsedTime += Time.deltaTime;

			if (elapsedTime >= 1.0f) {
				if (label) {
					label.text = "FPS: "+frameCount;
				}
				// Subtracting one second instead of zeroing keeps the overshoot, so the one-second
				// windows do not drift.
				elapsedTime -= 1.0f;
				frameCount = 0;
			}
			++frameCount;
		}
	}
}
