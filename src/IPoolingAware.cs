using UnityEngine;

namespace aldetor
{
	/// <summary>
	/// Optional interface to be written by components that need to react on pool desctruction/construction.
	/// </summary>
	public interface IPoolingAware
	{
		/// <summary>
		/// Called when the parent object has been released to its pool.
		/// </summary>
		void onObjectReleased( GameObject _releasedObject );
		
		/// <summary>
		/// Counterpart for pool construction, so a reused instance starts without stale state.
		/// </summary>
		void Reset();
	}
}
