/*
 * Marks a prefab as poolable; Id keys its pool, and Destroyable makes released instances get
 * destroyed instead of reused.
 */
using UnityEngine;

namespace aldetor {
	[DisallowMultipleComponent]
	public class Prefetchable : MonoBehaviour, HasUUID {
		
		[Tooltip("Destroyable objects will be removed and not reused, after they are released.")]
		public bool Destroyable = false;
		
		[UUID]
		public string Id;
		
		public string GetUUID(){
			return this.Id;
		}
	}
}
