/*
 * Eases a Vector3 between two points by driving three ValueEasing instances, one per axis, built
 * with the same duration and curve or equation. Callers advance it with Increase and then read
 * Current.
 */
namespace aldetor.util
{
    using UnityEngine;

	public class Vector3Easing
	{
		private ValueEasing x;
		private ValueEasing y;
		private ValueEasing z;

		/// <summary>
		/// Stays Vector3.zero until the first Increase rather than starting at _from, because
		/// neither constructor sets it.
		/// </summary>
		private Vector3 current;
		
		public Vector3Easing( Vector3 _from, Vector3 _to, float _duration, SplineEasing _easing )
		{
			x = new ValueEasing( _from.x, _to.x, _duration, _easing );
			y = new ValueEasing( _from.y, _to.y, _duration, _easing );
			z = new ValueEasing( _from.z, _to.z, _duration, _easing );
		}
		
		public Vector3Easing( Vector3 _from, Vector3 _to, float _duration, EasingEquationDelegate _easingEquation )
		{
			x = new ValueEasing( _from.x, _to.x, _duration, _easingEquation );
			y = new ValueEasing( _from.y, _to.y, _duration, _easingEquation );
			z = new ValueEasing( _from.z, _to.z, _duration, _easingEquation );
		}
		
		public Vector3 Current
		{
			get { return current; }
		}
		
		public bool EndReached
		{
			get { return x.EndReached; }
		}
		
		public void Increase( float _delta )
		{
			x.Increase( _delta );
			y.Increase( _delta );
			z.Increase( _delta );
			
			current = new Vector3( x.Current, y.Current, z.Current );
		}
	}
}
