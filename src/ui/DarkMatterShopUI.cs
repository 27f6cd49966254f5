/*
 * Dark matter shop panel with one permanent boost card per slot, a dimension jump button and an
 * info button. Reset creates a DarkMatterShopEntryUI in each non-null slot from BoostManager's
 * shop list and hooks the buttons. Buying a card spends dark matter, adds the boost and swaps the
 * card for the next entry through a fade-out and fade-in. The jump button computes the rewards,
 * pushes ConfirmDimensionJumpUI and performs the jump from its answer. SetScreenController must be
 * called before either button is used, as DarkMatterShopScreen.Init does.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using aldetor.util;
using aldetor.balancing;
using aldetor.config;

namespace aldetor.ui {
	public class DarkMatterShopUI : MonoBehaviour, IPoolingAware {
		public event Action Close;

		public Transform[] Slots;

		public GameObject EntryUI;

		public TutorialAwareButton JumpButton;

		public TutorialAwareButton InfoButton;

		/// <summary>
		/// Screens pushed on the shared controller: the jump screen receives a
		/// ConfirmDimensionJumpUI.Config and the info screen a BoosterInfoScreen.Config.
		/// </summary>
		public IScreen ConfirmJumpScreen;

		public IScreen BoosterInfoScreen;

		private DarkMatterShopEntryUI[] entryUI;

		private ScreenController screenController;

		public void SetScreenController(ScreenController _screenController) {
			this.screenController = _screenController;
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			GameProgressManager.Instance.SectorChanged-=onSectorChanged;

			this.InfoButton.Clicked -= this.onInfoButton;
			this.JumpButton.Clicked -= onJumpButton;

			if(entryUI != null) {
				for(int i = 0; i< entryUI.Length; i++) {
					if(entryUI[i] != null) {
						Destroy(entryUI[i].gameObject);
					}
				}

				// Nulling the array makes any pending fade callbacks of the destroyed cards do
				// nothing.
				entryUI = null;
			}
		}

		void OnDestroy() {
			GameProgressManager.Instance.SectorChanged-=onSectorChanged;
		}

		public void Reset()
		{
			if(this.Slots != null) {
				entryUI = new DarkMatterShopEntryUI[this.Slots.Length];

				List<PermanentBoostShopEntry> shopList = BoostManager.Instance.GetShopList();

				for(int i = 0; i < this.Slots.Length; i++)
				{
					if(this.Slots[i] != null) {
						// Slot i takes the i-th shop list entry, so the list needs at least as
						// many entries as there are slots.
						PermanentBoostShopEntry shopEntry = shopList[i];
						
						GameObject boost_entry_go = (GameObject) Instantiate(EntryUI, Vector3.zero, Quaternion.identity);
						boost_entry_go.transform.SetParent(this.Slots[i], false);
						boost_entry_go.transform.localPosition = Vector3.zero;

						DarkMatterShopEntryUI boost_entry = boost_entry_go.GetComponent<DarkMatterShopEntryUI>();
						boost_entry.SetConfig(shopEntry, i);
						boost_entry.Clicked+=this.onEntryClicked;

						entryUI[i] = boost_entry;
					}
				}
			}

			this.JumpButton.Clicked += onJumpButton;
			this.InfoButton.Clicked += onInfoButton;

			onSectorChanged();

			GameProgressManager.Instance.SectorChanged+=onSectorChanged;
		}
		

		private void onInfoButton(TutorialAwareButton _tutorialAwareButton) {

			BoosterInfoScreen.Config boosterInfoScreenConfig = new BoosterInfoScreen.Config();
            // The info screen closes itself by popping from the same controller.
            boosterInfoScreenConfig.CloseCallback = ()=>{
                this.screenController.PopScreen();
            };

            this.screenController.PushScreen(this.BoosterInfoScreen, boosterInfoScreenConfig);
		}

		void onSectorChanged () {

		}

		void onJumpButton(TutorialAwareButton _button) {

			int currentSector = GameProgressManager.Instance.CurrentSector;
			double collectedDarkMatter = WalletManager.Instance.CollectedDrakMatter;

			// Reward is the collected dark matter times the current sector's multiplier: 200
			// collected at 1.5 gives 300.
			double darkMatterReward = collectedDarkMatter *
										SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, currentSector);

			double missileStorms = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.MissileStormCount, currentSector);

			// Credits are two hours (7200 s) of idle income scaled by the credits drop boost.
			double credits = GameUtil.CalculateIdleCredits((60*60*2)) * BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel, false);
				

			ConfirmDimensionJumpUI.Config confirmConfig = new ConfirmDimensionJumpUI.Config();

			confirmConfig.CollectedDarkMatter = collectedDarkMatter;

			confirmConfig.BossCount = 0;
			// Counts boss sectors strictly below the current one: in sector 5 with bosses at 2 and
			// 4, the count is 2.
			for(int i = 1; i < currentSector; i++) {
				if(SectorBalancing.Instance.HasBoss(i)) {
					confirmConfig.BossCount++;
				}
			}

			confirmConfig.DarkMatterAmount = darkMatterReward;
			confirmConfig.MissileStormAmount = missileStorms;

			confirmConfig.CreditAmount = credits;

			confirmConfig.CurrentSector = GameProgressManager.Instance.CurrentSector;

			confirmConfig.CurrentBonus = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, currentSector);

			// The next sector is the one GetNextValueChange returns after the current sector,
			// shown with the multiplier that applies there.
			int nextSector = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator).GetNextValueChange(GameProgressManager.Instance.CurrentSector);
			confirmConfig.NextSector = nextSector;
			confirmConfig.NextBonus = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, nextSector);

            // The premium target is the current sector times PremiumSectorFactor, floored, then
            // moved past boss sectors. Sector 40 with factor 1.5 gives 60, or 61 if sector 60 has
            // a boss.
            int premiumSector = (int) Math.Floor(GameProgressManager.Instance.CurrentSector * GlobalConfig.Instance.DDrive.PremiumSectorFactor);
            while(SectorBalancing.Instance.HasBoss(premiumSector)) {
                premiumSector ++;
            }

            confirmConfig.PremiumSector = premiumSector;
            confirmConfig.PremiumCost = GlobalConfig.Instance.DDrive.PremiumCost;

            confirmConfig.EndedCallback = (ConfirmDimensionJumpUI.DDRiveResult _jumpResult)=>{

                // The confirm screen is popped for every answer, so NoJump only closes it.
                screenController.PopScreen();

                if(_jumpResult == ConfirmDimensionJumpUI.DDRiveResult.FreeJump) {
                    ScreenController.UiFxOverlayInstance.ClearScreens();
    				aldetor.statistics.SectorStatistics.Instance.MarkAscension();
				    // The free jump passes 1 where the premium jump passes premiumSector.
				    LevelContext.Instance.Ascent(darkMatterReward, missileStorms, credits, 1);
                    aldetor.tracking.TrackingUtility.TrackPremiumAscension(GameProgressManager.Instance.CurrentSector, GameProgressManager.Instance.Ascensions, "free");
                } else if(_jumpResult == ConfirmDimensionJumpUI.DDRiveResult.PremiumJump) {
                    // The confirm screen only compared the balance; the diamonds are spent here,
                    // and if that fails no jump happens.
                    if(WalletManager.Instance.UseDiamonds(GlobalConfig.Instance.DDrive.PremiumCost)) {
                        ScreenController.UiFxOverlayInstance.ClearScreens();
                        aldetor.statistics.SectorStatistics.Instance.MarkAscension();
                        LevelContext.Instance.Ascent(darkMatterReward, missileStorms, credits, premiumSector);
                        aldetor.tracking.TrackingUtility.TrackPremiumAscension(GameProgressManager.Instance.CurrentSector, GameProgressManager.Instance.Ascensions, "premium_1");
                    }
                }
            };

			this.screenController.PushScreen(this.ConfirmJumpScreen, confirmConfig);
}

		private void onEntryClicked(PermanentBoostShopEntry _permanentBoostConfig, int _slot)
		{
			// Nothing happens unless the dark matter can be spent. The statistics key joins DM_,
			// the boost type and its counting number.
			if(WalletManager.Instance.UseDarkMatter(_permanentBoostConfig.Cost)) {

				aldetor.statistics.ShopStatistics.Instance.AddPurchase("DM_"+_permanentBoostConfig.Type+"_"+_permanentBoostConfig.CountingNumber);
				BoostManager.Instance.AddPermanentBoost(_permanentBoostConfig.Type, 1);

				// BoostManager supplies the entry that replaces the bought one in this slot.
				PermanentBoostShopEntry config =BoostManager.Instance.OnPremanentBoostBought(_slot);

				// The old entry is unhooked at once, so a tap while it fades out buys nothing; it is
				// destroyed when the fade ends.
				this.entryUI[_slot].Clicked -= this.onEntryClicked;
				this.entryUI[_slot].FadeOut(()=>{
					// The panel may be released during the fade, which nulls entryUI; in that case
					// the swap is skipped.
					if(this.entryUI != null && this.entryUI[_slot] != null) {
						Destroy(this.entryUI[_slot].gameObject);

						GameObject boost_entry_go = (GameObject) Instantiate(EntryUI, Vector3.zero, Quaternion.identity);
						boost_entry_go.transform.SetParent(this.Slots[_slot], false);
						boost_entry_go.transform.localPosition = Vector3.zero;

						
						DarkMatterShopEntryUI boost_entry = boost_entry_go.GetComponent<DarkMatterShopEntryUI>();
						boost_entry.SetConfig(config, _slot);
						

						this.entryUI[_slot] = boost_entry;

						BoostManager.Instance.SaveState ();

						// The new card accepts taps only after its fade-in ends, matching the
						// unhook above.
						this.entryUI[_slot].FadeIn(()=>{
							if(this.entryUI != null && this.entryUI[_slot] != null) {
								this.entryUI[_slot].Clicked += this.onEntryClicked;
							}
						});
					}
				});
			}
		}
	}
}
