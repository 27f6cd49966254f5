/*
 * Moves the object along local -z at speed times the factor from SetSpeedFactor. When it passes
 * minz it jumps forward by addz, so it keeps cycling within a band of z.
 */
using aldetor;
using UnityEngine;

namespace aldetor.util
{
	[DisallowMultipleComponent]
	public class InfiniteScrolling : MonoBehaviour
	{
		public float minz;
		public float addz;
		public float speed;

		private float speedFactor = 1f;

		private void Start()
		{
		}

		public void SetSpeedFactor(float _speedFactor)
		{
			speedFactor = _speedFactor;
		}

		private void Update()
		{
			Vector3 diff = new Vector3(0,0,-1) * TimeManager.DeltaTime * (speed * speedFactor);
			transform.localPosition += diff;

			if (transform.localPosition.z < minz) {
				transform.localPosition += new Vector3(0, 0, addz);
			}
		}
	}
}
