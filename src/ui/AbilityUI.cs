/**
 * UI class that will handle the abilityButtons and the input for them
 */
using aldetor.config;
using UnityEngine;
namespace aldetor.ui
{
	public class AbilityUI : MonoBehaviour
	{

		/// <summary>
		/// Button index equals the AbilityManager slot index; the array holds three slots by
		/// default.
		/// </summary>
		public AbilityButton[] Buttons = new AbilityButton[3];

		public AbilityUI()
		{
		}


		// Use this for initialization
		void Start()
		{
			if (Buttons != null)
			{
				// Each button gets the ability currently in its slot and forwards its clicks to
				// UseAbility.
				for (int i = 0; i < Buttons.Length; i++)
				{
					Buttons[i].SetAbility(AbilityManager.Instance.GetAbilityInSlot(i));
					Buttons[i].Clicked += onAbilityClicked;
				}
			}
			AbilityManager.Instance.AbilityAssigned += onAbilityAssigned;

		}

		void OnDestroy()
		{
			AbilityManager.Instance.AbilityAssigned -= onAbilityAssigned;
		}

		/// <summary>
		/// _slot indexes Buttons directly, so it must be below Buttons.Length.
		/// </summary>
		private void onAbilityAssigned(int _slot, PlayerShipAbilityConfig _playerShipAbilityConfig)
		{
			if (Buttons[_slot] != null)
			{
				Buttons[_slot].SetAbility(_playerShipAbilityConfig);
			}
		}

		private void onAbilityClicked(PlayerShipAbilityConfig _playerShipAbilityConfig)
		{

			AbilityManager.Instance.UseAbility(_playerShipAbilityConfig);
		}
	}
}
