/*
 * Fades the shader _Alpha of a set of planes between 0 and 1, and keeps one live instance per
 * effect Type in static slots. Awake keeps the first instance of each Type to wake and destroys
 * the GameObject of any later one. OnDestroy clears a slot only if it holds this instance. Start
 * collects the plane materials, zeroes their alpha and hides the planes. FadeIn, Wait and FadeOut
 * each replace the single running easing and its callback, starting from the current alpha so one
 * fade can interrupt another. Update drives the easing and runs the callback once when it ends.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
	[DisallowMultipleComponent]
	public class Hyperspeed : MonoBehaviour
	{
		public enum HyperSpeedType {
			HyperSpeed,
			SpeedLines
		}

		private static Hyperspeed hyperspaceInstance, speedlinesInstance;

		public HyperSpeedType Type;
		public List<MeshRenderer> Planes = new List<MeshRenderer>();
		public float FadeSpeed;
		private int shaderAlphaId;

		private ValueEasing alphaEasing;
		private Action alphaEasingCallback;
		private readonly List<Material> materials = new List<Material>();

		public static Hyperspeed HyperspaceInstance {
			get { return hyperspaceInstance; }
		}

		public static Hyperspeed SpeedlinesInstance {
			get { return speedlinesInstance; }
		}

		private void Awake()
		{
			if (Type == HyperSpeedType.HyperSpeed) {
				if (hyperspaceInstance != null
				    && hyperspaceInstance.GetInstanceID() != GetInstanceID()) {
					Destroy (gameObject);
					return;
				}
				hyperspaceInstance = this;
			}

			if (Type == HyperSpeedType.SpeedLines) {
				if (speedlinesInstance != null
				    && speedlinesInstance.GetInstanceID() != GetInstanceID()) {
					Destroy (gameObject);
					return;
				}
				speedlinesInstance = this;
			}
		}

		private void OnDestroy()
		{
			if (Type == HyperSpeedType.HyperSpeed
				&& hyperspaceInstance != null
				    && hyperspaceInstance.GetInstanceID() == GetInstanceID()) {
				hyperspaceInstance = null;
			}

			if (Type == HyperSpeedType.SpeedLines
				&& speedlinesInstance != null
			    && speedlinesInstance.GetInstanceID() == GetInstanceID()) {
				speedlinesInstance = null;
			}
		}

		private void Start()
		{
			shaderAlphaId = Shader.PropertyToID ("_Alpha");
			materials.Clear ();
			for (int i = 0; i < Planes.Count; ++i) {
				// Renderer.material gives this renderer its own material instance, so the alpha
				// writes in Update change no other renderer that shares the asset.
				materials.Add (Planes [i].material);
				Planes [i].material.SetFloat (shaderAlphaId, 0f);
				Planes [i].gameObject.SetActive (false);
			}
		}

		private void Update()
		{
			if (alphaEasing != null) {
				alphaEasing.Increase (TimeManager.DeltaTime);
				for (int i = 0; i < materials.Count; ++i) {
					materials [i].SetFloat (shaderAlphaId, alphaEasing.Current);
				}
				if (alphaEasing.EndReached) {
					alphaEasing = null;
					if (alphaEasingCallback != null) {
						// The field is cleared before the call, so a callback that starts a new
						// fade keeps the callback that fade sets.
						var c = alphaEasingCallback;
						alphaEasingCallback = null;
						c ();
					}
				}
			}
		}

		public void FadeIn(Action _callback = null)
		{
			for (int i = 0; i < Planes.Count; ++i) {
				Planes [i].gameObject.SetActive (true);
			}

			// With a fade running, it starts from the current alpha so there is no jump; when idle
			// it starts from 0.
			float fromValue = 0f;
			if (alphaEasing != null) {
				fromValue = alphaEasing.Current;
			}

			alphaEasing = new ValueEasing (fromValue, 1f, FadeSpeed, SplineEasing.ExpoIn);
			alphaEasingCallback = () => {
				if (_callback != null) {
					_callback();	
				}
			};
		}

		/// <summary>
		/// Drops any running fade and its callback without invoking it, then hides the planes;
		/// material alpha keeps whatever value it last had.
		/// </summary>
		public void KillTransition()
		{
			if (alphaEasing != null) {
				alphaEasing = null;
			}
			for (int i = 0; i < Planes.Count; ++i) {
				Planes [i].gameObject.SetActive (false);
			}
			alphaEasingCallback = null;
		}

		public void Wait(float _duration, Action _callback)
		{
			// Holds alpha at its current value (1 when idle) for _duration, giving a delayed
			// callback with no visible change.
			float val = 1f;
			if (alphaEasing != null) {
				val = alphaEasing.Current;
			}
			alphaEasing = new ValueEasing (val, val, _duration, SplineEasing.ExpoIn);
			alphaEasingCallback = () => {
				if (_callback != null) {
					_callback();	
				}
			};
		}

		public void FadeOut(Action _callback = null)
		{
			float fromValue = 1f;
			if (alphaEasing != null) {
				fromValue = alphaEasing.Current;
			}

			// The planes are hidden only after alpha reaches 0; a FadeIn before then replaces this
			// callback, so they stay visible.
			alphaEasing = new ValueEasing (fromValue, 0f, FadeSpeed, SplineEasing.ExpoOut);
			alphaEasingCallback = () => {
				for (int i = 0; i < Planes.Count; ++i) {
					Planes [i].gameObject.SetActive (false);
				}

				if (_callback != null) {
					_callback();
				}
			};					
		}
	}
}
