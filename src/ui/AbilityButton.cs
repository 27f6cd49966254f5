/*
 * Drives one ability slot button: SetAbility binds a config and sets sprites, label and tutorial
 * id, then AbilityManager state events switch between a clickable button, a dimmed overlay while
 * active or blocked, and a countdown text during cooldown. Start may run after another component
 * has already called SetAbility, so it rebinds the stored ability after wiring the click handler.
 * Clicks are forwarded through Clicked with the bound config.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	
	[RequireComponent(typeof(Button))]
	public class AbilityButton : MonoBehaviour
	{
		public CanvasGroup DisabledImage;
		public Highlight Highlight;
		public Text Timer;
		public Text Description;
		public TutorialAwareButton Button;

		public Sprite DefaultImage;

		/// <summary>
		/// True only while in Cooldown and not blocked; Update then refreshes the countdown every
		/// frame.
		/// </summary>
		private bool timerActive;
		private AbilityState state;
		private PlayerShipAbilityConfig ability;
		public PlayerShipAbilityConfig Ability
		{
			get
			{
				return ability;	
			}
		}
		public event Action<PlayerShipAbilityConfig> Clicked;

		private void Awake()
		{
			
		}

		/// <summary>
		/// The highlight reuses the enabled sprite, while the overlay gets the deactivated one.
		/// </summary>
		private void setImage(Sprite _enabled, Sprite _disabled)
		{
			Image image = GetComponent<Image>();
			if (image != null)
			{
				image.sprite = _enabled;
			}

			image = DisabledImage.GetComponent<Image>();
			if (image != null)
			{
				image.sprite = _disabled;
			}

			image = Highlight.GetComponent<Image>();
			if (image != null)
			{
				image.sprite = _enabled;
			}

		}

		/// <summary>
		/// Null clears the slot: DefaultImage is shown on both images and the button stays
		/// non-interactable.
		/// </summary>
		public void SetAbility(PlayerShipAbilityConfig _ability)
		{
			ability = _ability;

			if (ability != null)
			{
				setImage(ability.Image, ability.DeactivatedImage);

				Description.text = ability.Name.LocalizedText;

				Button.SetTutorialId("ABILITY_"+_ability.name+"_BUTTON");
				// A config whose Ability is null is shown but cannot be clicked.
				Button.Button.interactable =  _ability.Ability != null;
				state = AbilityManager.Instance.GetState(ability);
				onabilitystateChanged(ability, state);
			}
			else
			{
				setImage(DefaultImage, DefaultImage);
				Description.text = string.Empty;
				Button.SetTutorialId(string.Empty);
				Button.Button.interactable = false;
			}

			// Blocking applies to both branches; &= can only switch interactable off, never on.
			Button.Button.interactable &= !AbilityManager.Instance.IsAbilityBlocked(ability);

		}
		private void Start()
		{
			DisabledImage.gameObject.SetActive(false);
			Timer.gameObject.SetActive(false);

			Button.Clicked += onButton;

			// Kept off until SetAbility decides, so the button cannot be clicked before it is
			// bound.
			Button.Button.interactable = false;

			SetAbility(ability);

			AbilityManager.Instance.AbilityStateChanged += onabilitystateChanged;
			AbilityManager.Instance.Reset += onAbilityReset;
		}

		private void OnDestroy()
		{
			AbilityManager.Instance.AbilityStateChanged -= onabilitystateChanged;
			AbilityManager.Instance.Reset -= onAbilityReset;
		}

		private void onAbilityReset()
		{
			if (ability != null)
			{
				state = AbilityManager.Instance.GetState(ability);
				onabilitystateChanged(ability, state);
				
			}
		}

		/// <summary>
		/// Events for other abilities leave the stored state unchanged but still refresh this
		/// button against the blocked flag, e.g. a Cooldown event for another slot redraws this one
		/// with its own state.
		/// </summary>
		private void onabilitystateChanged(PlayerShipAbilityConfig _ability, AbilityState _state)
		{
			if (ability == null)
			{
				return;
			}
			bool blocked = AbilityManager.Instance.IsAbilityBlocked(ability);
			if (ability != null && _ability.Id == ability.Id)
			{
				state = _state;
			}

			// The three checks are independent; a state that matches none of them, such as blocked
			// while in Cooldown, leaves the display as it was.
			if (!blocked && state == AbilityState.Available)
			{
				timerActive = false;
				DisabledImage.gameObject.SetActive(false);
				Timer.gameObject.SetActive(false);
				Button.Button.interactable = ability.Ability != null;
			}
				
			if ((blocked && state == AbilityState.Available )|| state == AbilityState.Active)
			{
				timerActive = false;
				DisabledImage.alpha = 1f;
				DisabledImage.gameObject.SetActive(true);
				Timer.gameObject.SetActive(false);
				Button.Button.interactable = false;
			}
				
			if (!blocked && state == AbilityState.Cooldown)
			{
				timerActive = true;
				updateText();
				Timer.gameObject.SetActive(true);
				DisabledImage.alpha = 1f;
				DisabledImage.gameObject.SetActive(true);
				Button.Button.interactable = false;
			}
		}

		private void onButton(TutorialAwareButton _button)
		{
			if (Clicked != null)
				Clicked(ability);
		}

		private void updateText()
		{
			// Remaining cooldown with one decimal and an "s" suffix, e.g. 3.14 becomes "3.1s".
			Timer.text = AbilityManager.Instance.GetRemainingCooldown(ability).ToString("0.0") + "s";
		}

		private void Update()
		{
			if (timerActive)
			{
				updateText();
			}
		}
	}
}
