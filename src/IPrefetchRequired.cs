/*
 * Contract for objects that declare which prefabs, and how many of each, must be prefetched.
 */
using UnityEngine;

namespace aldetor
{
	public interface IPrefetchRequired
	{
		PrefetchInfo[] RequiredPrefetchables { get; }
	}
}
