/*
 * Spins the object at a constant random rate chosen each time it is enabled, with each axis
 * between -MaxSpeed and MaxSpeed degrees per second, applied in local space every frame.
 */
using System;
using UnityEngine;

namespace aldetor
{
	[DisallowMultipleComponent]
	public class RandomFloating : MonoBehaviour
	{
		public float MaxSpeed = 5f;

		private Vector3 floatingRotation = Vector3.zero;

		private void Start()
		{
		}

		private void OnEnable()
		{
			floatingRotation = new Vector3(UnityEngine.Random.Range(-MaxSpeed, MaxSpeed), UnityEngine.Random.Range(-MaxSpeed, MaxSpeed), UnityEngine.Random.Range(-MaxSpeed, MaxSpeed));
		}

		private void Update()
		{
			float dt = TimeManager.DeltaTime;
			transform.rotation *= Quaternion.Euler(floatingRotation * dt);
		}
	}
}
