using UnityEngine;

namespace aldetor.ui
{
	/// <summary>
	/// Shows the capacity left in the player's shield while one is bound; hidden otherwise.
	/// Read every frame, since a time shield runs down without events.
	/// </summary>
	public class PlayerShieldUI : MonoBehaviour
	{
		public ProgressBar ProgressBar;
		public CanvasGroup Canvas;

		private IShield shield;

		private void Start()
		{
			if (shield == null)
			{
				Canvas.alpha = 0f;
			}
		}

		public void Bind(IShield _shield)
		{
			shield = _shield;
			Canvas.alpha = 1f;
			ProgressBar.Reset(shield.CapacityPercentage);
		}

		public void Unbind()
		{
			shield = null;
			Canvas.alpha = 0f;
		}

		private void Update()
		{
			if (shield != null)
			{
				ProgressBar.Reset(Mathf.Clamp01(shield.CapacityPercentage));
			}
		}
	}
}
