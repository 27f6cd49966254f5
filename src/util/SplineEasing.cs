/*
 * Names the built-in easing curves; Vector3Easing passes the chosen one to a ValueEasing per axis.
 */
using UnityEngine;

namespace aldetor.util
{
	/// <summary>
	/// Types of easings.
	/// </summary>
	public enum SplineEasing
	{
		/// <summary>
		/// Values count up from 0 in declaration order, so inserting a member shifts every later
		/// value.
		/// </summary>
		Linear,

		QuadOut,
		QuadIn,
		QuadOutIn,
		QuadInOut,

		ExpoOut,
		ExpoIn,
		ExpoOutIn,
		ExpoInOut,

		CircOut,
		CircIn,
		CircOutIn,
		CircInOut,

		BounceIn,
		BounceOut,
		BounceInOut,
		BounceOutIn,

		BackIn,
		BackOut,
		BackInOut,
		BackOutIn,

		SineIn,
		SineOut,
		SineInOut,
		SineOutIn,

		CubicIn,
		CubicOut,
		CubicInOut,
		CubicOutIn,

		QuartIn,
		QuartOut,
		QuartInOut,
		QuartOutIn,

		QuintIn,
		QuintOut,
		QuintInOut,
		QuintOutIn,

		ElasticIn,
		ElasticOut,
		ElasticInOut,
		ElasticOutIn
	}
}
