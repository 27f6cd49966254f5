/*
 * Shield contract: capacity is used or trial-used by a value, set from a health figure and
 * reported as a percentage, with an event on use.
 */
using System;
using UnityEngine;

namespace aldetor
{
	public interface IShield
	{
		event Action<IShield> CapacityUsed;
		float CapacityPercentage { get; }
		Collider GetCollider();
		double UseCapacity( double _val );
		void SetCapacityByHealth( double _health );
		double TestUseCapacity( double _val );
	}
}
