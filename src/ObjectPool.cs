/*
 * Keeps inactive instances of one prefab for reuse. Require adds the shortfall between a requested
 * count and the current free instances to a pending count. PerformIncrementalPrefetch then creates
 * one instance per call, so the work can be spread across frames. GetObject takes a free instance,
 * or creates one if none are free, resets it, activates it and places it. ReleaseObject either
 * destroys the object or deactivates it and returns it to the free list. allObjects tracks every
 * live instance, while pool holds only the free ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace aldetor {
	public class ObjectPool {
		private readonly Transform container;
		private readonly GameObject prefab; 
		private readonly List<GameObject> pool = new List<GameObject>();
		private readonly List<GameObject> allObjects = new List<GameObject>();
		
		private int pooledCount = 0;
		private int prefetchCount = 0;
		private int onDemandInitializations = 0;
		
		public ObjectPool(Prefetchable _obj, Transform _container){
			this.prefab = _obj.gameObject;
			this.container = _container;
		}
		
		public void Require(int _count){
			if(pool.Count < _count){
				// Calls add up: with no free instances, Require(5) twice leaves a pending count of
				// 10.
				prefetchCount += _count - pool.Count;
			}
		}
		
		public bool NeedsPrefetching { 
			get { 
				return prefetchCount > 0; 
			}
		}
		
		private void prefetch(int _count){
			for(int i = 0; i < _count; i++){
				GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
				
				obj.transform.SetParent(container, true);
				
				obj.SetActive(false);
				
				allObjects.Add(obj);
				pool.Add(obj);
				pooledCount++;
				
				// The clamp keeps the count at zero when GetObject creates an instance on demand
				// with nothing pending.
				prefetchCount = Mathf.Max(0, prefetchCount - 1);
			}
		}
		
		public void PerformIncrementalPrefetch(){
			if(prefetchCount > 0){
				prefetch(1);
			}
		}
		
		public GameObject GetObject(Vector3 _position, Quaternion _rotation){
			// An empty pool never fails; it creates one instance immediately.
			if(pool.Count <= 0){
				onDemandInitializations++;
				
				prefetch(1);
			}
			
			// Taking from the end avoids shifting the list on removal.
			GameObject result = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
			
			var passiveComponents = result.GetComponentsInChildren<IPoolingAware>(true);
			for(int i = 0; i < passiveComponents.Length; i++){
				passiveComponents[i].Reset();
			}
			
			result.SetActive(true);
			
			Transform t = result.transform;
			t.position = _position;
			t.rotation = _rotation;
			
			return result;
		}
		
		public void ReleaseObject(GameObject _obj){
			var passiveComponents = _obj.GetComponentsInChildren<IPoolingAware>(true);
			foreach(var comp in passiveComponents){
				comp.onObjectReleased(_obj);
			}
			
			Prefetchable pre = _obj.GetComponent<Prefetchable>();
			
			if(pre.Destroyable){
				allObjects.Remove(_obj);
				MonoBehaviour.Destroy(_obj);
			}else{
				_obj.SetActive(false);
				pool.Add (_obj);
			}
		}
		
		public void Clear(){
			// The loop runs backwards because ReleaseObject removes destroyable objects from
			// allObjects.
			for(int i = allObjects.Count - 1; i >= 0; i--){
				var obj = allObjects[i];
				ReleaseObject(obj); //call releaseObject so all pooling aware components have an opportunity to react
				MonoBehaviour.Destroy(obj);
			}
			
			allObjects.Clear();
			pool.Clear();
		}
	}
}
