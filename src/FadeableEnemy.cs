/*
 * Fades an enemy out by swapping its renderers to fading materials. Awake collects the renderers
 * (every child MeshRenderer, or the inspector list) and caches a ShaderManager material id for
 * each. FadeOut swaps each renderer to the fading material for its id and starts a 0.5 s linear
 * alpha easing from 1 to 0. Update applies the alpha every frame and calls the stored callback
 * once when the easing ends. Reset restores the default materials on pool reuse.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using aldetor.util;

namespace aldetor {
	public class FadeableEnemy : MonoBehaviour, IPoolingAware {
		public bool AllMeshRenderer = true;
		public List<MeshRenderer> MeshRenderer = new List<MeshRenderer>();
		private int[] materialIds;
		private ValueEasing alphaEasing;
		private Action alphaFadeEndedCallback;

		// Use this for initialization
		void Awake() {
			if (AllMeshRenderer) {
				MeshRenderer.Clear();
				MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
				for (int i = 0; i < meshRenderers.Length; i++) {
					MeshRenderer.Add(meshRenderers[i]);
				}
			}
			// Index-aligned with MeshRenderer, and computed only once, from the materials present
			// at Awake.
			materialIds = new int[MeshRenderer.Count];
			for (int i = 0; i < MeshRenderer.Count; i++) {
				materialIds[i] = ShaderManager.Instance.GetEnemyMaterialId(MeshRenderer[i].sharedMaterial);
			}
		}

		public void FadeOut(Action _callback) {
			if (MeshRenderer != null) {
				for (int i = 0; i < MeshRenderer.Count; i++) {
					Material fadingMaterial = ShaderManager.Instance.GetEnemyFadingMaterial(materialIds[i]);
					MeshRenderer[i].sharedMaterial = fadingMaterial;
					fadingMaterial.SetFloat(ShaderManager.AlphaId, 1.0f);
				}
				alphaEasing = new ValueEasing(1.0f, 0.0f, 0.5f, SplineEasing.Linear);
				alphaFadeEndedCallback = _callback;
			}
		}


		// Update is called once per frame
		void Update() {
			if (alphaEasing != null) {
				// Uses TimeManager's delta rather than Unity's, so the fade follows whatever time
				// scaling that manager applies.
				alphaEasing.Increase(TimeManager.DeltaTime);
				for (int i = 0; i < MeshRenderer.Count; i++) {
					Material fadingMaterial = ShaderManager.Instance.GetEnemyFadingMaterial(materialIds[i]);
					fadingMaterial.SetFloat(ShaderManager.AlphaId, alphaEasing.Current);
				}
				if (alphaEasing.EndReached) {
					alphaEasing = null;
					if (alphaFadeEndedCallback != null) {
						// Cleared before invoking, so a callback that starts a new fade keeps its
						// own callback.
						Action callback = alphaFadeEndedCallback;
						alphaFadeEndedCallback = null;
						callback.Invoke();
					}
				}
			}
		}

		public void onObjectReleased(GameObject _releasedObject) {
		}

		/// <summary>
		/// Puts the default materials back and cancels any running fade without invoking its
		/// callback.
		/// </summary>
		public void Reset() {
			for (int i = 0; i < MeshRenderer.Count; i++) {
				MeshRenderer[i].sharedMaterial = ShaderManager.Instance.GetEnemyDefaultMaterial(materialIds[i]);
			}
			alphaEasing = null;
			alphaFadeEndedCallback = null;
		}
	}
}
