/*
 * Card for one buyable permanent boost in the dark matter shop. SetConfig fills the card from the
 * boost definition and the shop entry. The button stays enabled only while the wallet holds at
 * least the entry's cost, and this is rechecked on every dark matter change. A tap raises Clicked
 * with the entry and its slot; FadeIn and FadeOut play a clip and run their callback once the clip
 * stops.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor.ui {
	[RequireComponent(typeof(Animation))]
	public class DarkMatterShopEntryUI : MonoBehaviour {

		public event Action<PermanentBoostShopEntry, int> Clicked;


		public Image Image;

		public Text NameLabel;

		public Text ValueLabel;

		public Text CostLabel;

		public Button Button;

		public AnimationClip FadeInAnim;

		public AnimationClip FadeOutanim;

		private Animation animationComp;

		private Action animationCallback;

		private PermanentBoostShopEntry config;

		private int slot;

		void Awake() {
			animationComp = GetComponent<Animation>();
		}

		void Start() {
			WalletManager.Instance.DarkMatterIncreased += onDarkMatterIncreased;
			WalletManager.Instance.DarkMatterDecreased += onDarkMatterDecreased;

			this.Button.onClick.AddListener(onButtonClicked);
		}

		void onButtonClicked()
		{
			if(this.Clicked != null) {
				this.Clicked(this.config, this.slot);
			}
		}

		void OnDestroy() {
			WalletManager.Instance.DarkMatterIncreased -= onDarkMatterIncreased;
			WalletManager.Instance.DarkMatterDecreased -= onDarkMatterDecreased;
		}

		void onDarkMatterDecreased()
		{
			updateButtonState();
		}

		void onDarkMatterIncreased(double _d)
		{
			updateButtonState();
		}

		public void SetConfig(PermanentBoostShopEntry _config, int _slot)
		{
			this.slot = _slot;
			this.config = _config;

			aldetor.config.BoostDefinitionConfig download_boost_cfg = BoostManager.Instance.GetBoostDefinitionByType(this.config.Type);

			this.Image.sprite = download_boost_cfg.Image;
			this.NameLabel.text = download_boost_cfg.Name.LocalizedText;
			// The description's ##1## placeholder is replaced by the value as a percentage: a
			// Value of 0.05 becomes 5.
			this.ValueLabel.text = download_boost_cfg.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedString(this.config.Value*100.0, false));
			this.CostLabel.text = GameUtil.DoubleToFormatedString(this.config.Cost, false);

			updateButtonState();
		}

		void updateButtonState()
		{
			// The button stays disabled until SetConfig supplies a config; a cost of 500 with 499
			// dark matter also disables it.
			this.Button.interactable = this.config != null && (this.config.Cost <= WalletManager.Instance.DarkMatter);
		}

		public void FadeOut(Action _callback = null) {
			animationComp.Play(FadeOutanim.name);
			// Only one callback can be pending; starting a new fade replaces the callback of an
			// unfinished one.
			animationCallback = _callback;
		}

		public void FadeIn(Action _callback = null) {
			animationComp.Play(FadeInAnim.name);
			animationCallback = _callback;
		}

		/// <summary>
		/// Polled each frame. The callback is cleared before it runs, so it fires once even if it
		/// starts another fade.
		/// </summary>
		void Update() {
			if(animationCallback != null && !animationComp.isPlaying) {
				Action callback = animationCallback;
				animationCallback = null;
				callback();
			}
		}
	}
}
