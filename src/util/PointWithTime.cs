/*
 * Pairs a Vector3 position with a float time value.
 */
using UnityEngine;

namespace aldetor.util
{
	public struct PointWithTime
	{
		public Vector3 Point;
		public float Time;
	}
}
