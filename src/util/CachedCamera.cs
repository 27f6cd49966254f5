using UnityEngine;

namespace aldetor.util
{
	/// <summary>
	/// Looks the scene's camera up once, and again only after it was destroyed.
	/// </summary>
	public class CachedCamera
	{
		private Camera main;

		public Camera Main
		{
			get
			{
				if (main == null)
				{
					main = Object.FindObjectOfType<Camera>();
				}
				return main;
			}
		}
	}
}
