/*
 * Contract for projectiles that are ticked with a delta time, can be disarmed and expose their
 * GameObject.
 */
using UnityEngine;

namespace aldetor
{
	public interface IProjectile
	{
		void Disarm();
		void Update_internal( float _dt );
		GameObject GetGameObject();
	}
}
