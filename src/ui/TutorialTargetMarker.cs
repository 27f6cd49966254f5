/*
 * Moves the marker each frame to its target's screen point through the main camera. When asked, it
 * fades the alpha to 0 over 0.3 seconds and then runs the callback once.
 */
using System;
using UnityEngine;
using aldetor.util;

namespace aldetor.ui
{
	/// <summary>
	/// Marker on the UI target layer that follows an object of the level on screen until it is
	/// faded out.
	/// </summary>
	public class TutorialTargetMarker : MonoBehaviour
	{
		public CanvasGroup Canvas;

		private Transform target;
		private ValueEasing fadeEasing;
		private Action fadeCallback;
		private CachedCamera cachedCamera = new CachedCamera();

		public void SetTarget(Transform _target)
		{
			target = _target;
			Canvas.alpha = 1f;
			// Placed at once, so the marker is not drawn at its old position before the next
			// Update.
			transform.position = cachedCamera.Main.WorldToScreenPoint(target.position);
		}

		public void FadeOut(Action _onDone)
		{
			fadeCallback = _onDone;
			fadeEasing = new ValueEasing(Canvas.alpha, 0f, 0.3f, SplineEasing.Linear);
		}

		private void Update()
		{
			// Unity's bool check is false for a destroyed target, and the marker then stays where
			// it last was.
			if (target)
			{
				transform.position = cachedCamera.Main.WorldToScreenPoint(target.position);
			}

			if (fadeEasing != null)
			{
				fadeEasing.Increase(Time.deltaTime);
				Canvas.alpha = fadeEasing.Current;
				if (fadeEasing.EndReached)
				{
					fadeEasing = null;
					Action callback = fadeCallback;
					fadeCallback = null;
					if (callback != null)
					{
						callback();
					}
				}
			}
		}
	}
}
