/**
 * This class is a base class for all screens used in the UI.
 * This class provides all the lifecylce methods that screens can use.
 */
using System;
using UnityEngine;

namespace aldetor.ui
{
	/// <summary>
	/// Base for all screens; OnHide is optional while the other steps must be given.
	/// </summary>
	public abstract class IScreen : MonoBehaviour
	{
		public abstract void Init(ScreenController _screenController, object _data);

		public abstract void Show(bool _firstTime);

		public abstract void FadeIn(Action _callback);

		public abstract void FadeOut(Action _callback);

		public abstract SerializableData Serialize();

		public abstract void Deserialize(SerializableData _data);

		public virtual void OnHide(bool _lastTime)
		{
		}
	}

}
