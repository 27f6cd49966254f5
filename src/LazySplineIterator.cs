using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
	/// <summary>
	/// Walks a cardinal spline through the points by distance (tau is the tension, 0.5 gives a
	/// Catmull-Rom curve). Each segment is measured only when the walk enters it. With a loop
	/// index the walk goes on from the last point back to that point forever; otherwise it ends
	/// at the last point.
	/// </summary>
	public class LazySplineIterator
	{
		private const int SAMPLES = 16;

		private List<Vector3> points;
		private int loopIndex;
		private float speed;
		private float tau;

		private int segment;
		private float[] lengths = new float[SAMPLES + 1];
		private float distance;
		private bool endReached;
		private Vector3 position;
		private Vector3 direction;

		public LazySplineIterator(List<Vector3> _points, int _loopIndex, float _speed, float _tau)
		{
			points = _points;
			loopIndex = _loopIndex >= 0 && _loopIndex < _points.Count - 1 ? _loopIndex : -1;
			speed = _speed;
			tau = _tau;
			if (points.Count < 2)
			{
				endReached = true;
				position = points.Count > 0 ? points[0] : Vector3.zero;
				return;
			}
			measure();
			place();
		}

		public bool EndReached
		{
			get { return endReached; }
		}

		public Vector3 Position
		{
			get { return position; }
		}

		/// <summary>
		/// Facing along the path.
		/// </summary>
		public Quaternion Rotation
		{
			get { return direction.sqrMagnitude > 0f ? Quaternion.LookRotation(direction, Vector3.up) : Quaternion.identity; }
		}

		/// <summary>
		/// Moves on by the distance times the speed.
		/// </summary>
		public void Increase(float _distance)
		{
			if (endReached)
			{
				return;
			}
			distance += _distance * speed;
			int empty = 0;
			while (distance >= lengths[SAMPLES])
			{
				if (loopIndex < 0 && segment >= points.Count - 2)
				{
					distance = lengths[SAMPLES];
					endReached = true;
					break;
				}
				distance -= lengths[SAMPLES];
				segment++;
				measure();
				empty = lengths[SAMPLES] > 0f ? 0 : empty + 1;
				if (empty > points.Count)
				{
					break;
				}
			}
			place();
		}

		/// <summary>
		/// The k-th point along the walk.
		/// </summary>
		private Vector3 point(int _k)
		{
			int n = points.Count;
			if (_k < 0)
			{
				return points[0];
			}
			if (_k >= n)
			{
				_k = loopIndex < 0 ? n - 1 : loopIndex + (_k - n) % (n - loopIndex);
			}
			return points[_k];
		}

		private Vector3 evaluate(float _t)
		{
			Vector3 p0 = point(segment), p1 = point(segment + 1);
			Vector3 m0 = tau * (p1 - point(segment - 1)), m1 = tau * (point(segment + 2) - p0);
			float t2 = _t * _t, t3 = t2 * _t;
			return (2f * t3 - 3f * t2 + 1f) * p0 + (t3 - 2f * t2 + _t) * m0 + (-2f * t3 + 3f * t2) * p1 + (t3 - t2) * m1;
		}

		private void measure()
		{
			Vector3 prev = evaluate(0f);
			for (int i = 1; i <= SAMPLES; i++)
			{
				Vector3 p = evaluate((float)i / SAMPLES);
				lengths[i] = lengths[i - 1] + (p - prev).magnitude;
				prev = p;
			}
		}

		private void place()
		{
			int i = 0;
			while (i < SAMPLES - 1 && lengths[i + 1] < distance)
			{
				i++;
			}
			float span = lengths[i + 1] - lengths[i];
			float f = span > 0f ? Mathf.Clamp01((distance - lengths[i]) / span) : 0f;
			Vector3 a = evaluate((float)i / SAMPLES), b = evaluate((float)(i + 1) / SAMPLES);
			position = Vector3.Lerp(a, b, f);
			if ((b - a).sqrMagnitude > 0f)
			{
				direction = b - a;
			}
		}
	}
}
