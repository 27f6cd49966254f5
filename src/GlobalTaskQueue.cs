/*
 * Keeps one scene-surviving object that runs queued coroutines one after another and pumps a
 * DelayableTaskQueue every frame. Callers reach it through Instance and hand work in with
 * QueueCoroutine or AddDelayableTask.
 */
using System.Collections;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace aldetor
{
	public class GlobalTaskQueue : MonoBehaviour
	{
		private static GlobalTaskQueue instance;
		public static GlobalTaskQueue Instance
		{
			get
			{
				// Creates the host object on first access; Awake on the new component then
				// registers it and marks it persistent.
				if (instance == null)
				{
					var go = new GameObject("GlobalTaskQueue");
					instance = go.AddComponent<GlobalTaskQueue>();
				}

				return instance;
			}
		}

		DelayableTaskQueue delayableTaskQueue = new DelayableTaskQueue();
		List<IEnumerator> coroutines = new List<IEnumerator>(); 
		void Awake()
		{
			if (instance != null && instance.GetInstanceID() != GetInstanceID())
			{
				Destroy(gameObject);
				return;
			}
			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		void Start() {
			StartCoroutine (coroutineWorker ());
		}

		public void QueueCoroutine(IEnumerator _routine) {
			coroutines.Add(_routine);
		}

		public IEnumerator coroutineWorker() {
			while(true) {
				// Yielding the dequeued IEnumerator makes Unity run it as a nested coroutine, so
				// the next one starts only after it finishes; an empty list just waits a frame.
				if (coroutines.Count > 0) {
					var coroutine = coroutines [0];
					coroutines.RemoveAt (0);
					yield return coroutine;
				}
				yield return new WaitForEndOfFrame ();
			}
		}

		public void AddDelayableTask(DelayableTaskQueue.DelayableTask _task)
		{
			delayableTaskQueue.AddDelayableTask(_task);
		}

		void Update()
		{
			delayableTaskQueue.ProcessTasks();
		}
	}
}
