using UnityEngine;
using System.Collections.Generic;
using System;

namespace aldetor {
	/// <summary>
	/// Scene singleton with one ObjectPool per Prefetchable Id. Instantiation is spread over frames
	/// in LateUpdate.
	/// </summary>
	public class PooledObjectManager : MonoBehaviour {
		
		//==============================================================================
		//=============================== SINGLETON ====================================
		private static PooledObjectManager instance;
		
		/// <summary>
		/// Instance of the PooledObjectManager singleton
		/// </summary>
		public static PooledObjectManager Instance { 
			get { 
				// Creates its own GameObject when no instance exists yet.
				if(instance == null){
					var go = new GameObject("PooledObjectManager");
					instance = go.AddComponent<PooledObjectManager>();
				}
				
				return instance; 
			}
		}
		
		private void Awake(){
			//kill extra instances, otherwise set instance to this instance
			if(instance != null && instance != this){
				GameObject.Destroy(this.gameObject);
				
				return;
			}else{
				instance = this;
			}
		}

		//==============================================================================
		//=============================== PREFETCH =====================================

		private bool prefetchNeeded = false;
		private ObjectPool lastPrefetched = null;

		/// <summary>
		/// Keyed by Prefetchable.Id, so prefabs sharing an Id share one pool.
		/// </summary>
		private readonly Dictionary<String, ObjectPool> pools = new Dictionary<String, ObjectPool>();


		private List<Action> prefetchCompletedCallbacks = new List<Action>();

		/// <summary>
		/// Add a callback that will be called as soon as all pools are fully prefetched.
		/// </summary>
		/// <param name="_callback">Callback.</param>
		public void AddPrefetchCompletedCallback(Action _callback){
			prefetchCompletedCallbacks.Add(_callback);
		}

		/// <summary>
		/// Request to prefetch & pool _count amount of _obj.
		/// </summary>
		/// <param name="_obj">_obj .</param>
		/// <param name="_count">_count .</param>
		private void RequireRecursive(GameObject _obj, int _count){
			//also prefetch child objects with the same prefab count
			IPrefetchRequired[] childRequires = _obj.GetComponentsInChildren<IPrefetchRequired>();
			if(childRequires != null){
				for(int i = 0; i < childRequires.Length; i++){
					PrefetchInfo[] prefetch = childRequires[i].RequiredPrefetchables;
					if(prefetch != null){
						for(int k = 0; k < prefetch.Length; k++){
							PrefetchInfo info = prefetch[k];
							if(info.Prefab){
								// Counts multiply, e.g. 5 parents each needing 2 children require
								// 10 children. Require recurses into the child in turn, so prefabs
								// must not require each other in a cycle.
								Require(info.Prefab, info.Count * _count);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Request to prefetch & pool all prefetchables in _prefetchList.
		/// </summary>
		public void Require(PrefetchInfo[] _prefetchList){
			for(int i = 0; i < _prefetchList.Length; i++){
				PrefetchInfo pInfo = _prefetchList[i];
				Require(pInfo.Prefab, pInfo.Count);
			}
		}

		/// <summary>
		/// Requests to prefetch and pool _count amount of _prefetchable
		/// </summary>
		/// <param name="_prefetchable">_prefetchable.</param>
		/// <param name="_count">_count.</param>
		public void Require(Prefetchable _prefetchable, int _count){
			string id = _prefetchable.Id;
			if(!pools.ContainsKey(id)){
				var container = new GameObject(_prefetchable.name);

				container.transform.SetParent(this.transform, true);

				ObjectPool pool = new ObjectPool(_prefetchable, container.transform);
				
				pools.Add(id, pool);
			}
			
			pools[id].Require(_count);

			RequireRecursive(_prefetchable.gameObject, _count);

			updatePrefetchNeeded();
		}

		/// <summary>
		/// Gets the object of _prefetchable.
		/// </summary>
		/// <returns>The object.</returns>
		public GameObject GetObject(Prefetchable _prefetchable){
			return GetObject(_prefetchable, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Gets the object of _prefetchable and assigns _position and _rotation and enables it.
		/// </summary>
		/// <returns>The object.</returns>
		public GameObject GetObject(Prefetchable _prefetchable, Vector3 _position, Quaternion _rotation){
			string id = _prefetchable.Id;
			if(!pools.ContainsKey(id)){
				// An unknown prefab gets a pool on the spot. Its object is then created on demand
				// because nothing is prefetched yet.
				Require(_prefetchable, 1);
			}
			
			if(pools.ContainsKey(id)){
				return pools[id].GetObject(_position, _rotation);
			}else{
				Debug.LogWarning("Unknown Prefetchable: "+_prefetchable.name);
				return null;
			}
		}
		
		/// <summary>
		/// Releases the object into it's pool.
		/// </summary>
		/// <param name="_obj">_obj.</param>
		public void ReleaseObject(GameObject _obj){
			Prefetchable pre = _obj.GetComponent<Prefetchable>();
			if(pre){
				string id = pre.Id;
				if(pools.ContainsKey(id)){
					pools[id].ReleaseObject(_obj);
				}else{
					Debug.LogWarning("Object has no pool!", _obj);
				}
			}else{
				Debug.LogWarning("Object was not a prefetchable!", _obj);
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance needs prefetching.
		/// </summary>
		/// <value><c>true</c> if this instance needs prefetching; otherwise, <c>false</c>.</value>
		public bool NeedsPrefetching { get { return prefetchNeeded; } }

		private void updatePrefetchNeeded(){
			foreach(ObjectPool pool in pools.Values) {
				if(pool.NeedsPrefetching){
					prefetchNeeded = true;
					return;
				}
			}
			
			prefetchNeeded = false;
		}

		private bool prefetch(){
			// Stays on one pool until it is done, so the pools are scanned only when switching.
			if(lastPrefetched == null || !lastPrefetched.NeedsPrefetching){
				lastPrefetched = null;
				foreach(ObjectPool pool in pools.Values) {
					if(pool.NeedsPrefetching){
						lastPrefetched = pool;
						break;
					}
				}
			}
			
			if(lastPrefetched != null){
				lastPrefetched.PerformIncrementalPrefetch();
				
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Performs a incremental prefetch on _time time.
		/// </summary>
		/// <param name="_time">_time.</param>
		private void PerformIncrementalPrefetch(float _time){
			float st = Time.realtimeSinceStartup;
			
			// Spends at most about the given time budget per frame, one instance per step.
			while(Time.realtimeSinceStartup - st < _time){
				if(!prefetch()){
					break;
				}
			}
			
			//updating the prefetch needed flag once per frame should be enough
			updatePrefetchNeeded();
		}

		/// <summary>
		/// Raises the late update event.
		/// </summary>
		void LateUpdate () {
			// Callbacks run only in a frame that starts with nothing outstanding.
			if(prefetchNeeded){
				PerformIncrementalPrefetch(0.02f);
			} else {
				// The list is swapped first, so callbacks added while these run wait for a later
				// frame.
				var callbacks = prefetchCompletedCallbacks;
				prefetchCompletedCallbacks = new List<Action>();
				
				for(int i = 0; i < callbacks.Count; i++){
					callbacks[i]();
				}
			}
		}
		
		/// <summary>
		/// Clears this instance. Destroys all pooled instances.
		/// </summary>
		public void Clear(){
			// Pools and their outstanding counts remain after clearing.
			foreach(ObjectPool pool in pools.Values) {
				pool.Clear();
			}
		}
		
		/// <summary>
		/// Called on OnDestroy.
		/// </summary>
		private void OnDestroy(){
			// Only the registered instance resets the static field. Destroyed duplicates leave it
			// alone.
			if(instance != null && instance.GetInstanceID() == this.GetInstanceID()){
				instance = null;
			}
		}
	}
}
