/*
 * Displays one objective in the objectives menu: its image, its description with the target value,
 * its diamond reward, a progress bar, and a take button that is enabled once the target is met.
 * SetStatus swaps which ObjectiveState the entry listens to, and ValuesUpdated then redraws the
 * progress. Taking the reward goes through ObjectivesManager, and the state's RewardTaken is
 * forwarded as this entry's RewardTaken. Handlers are removed on release and on destroy.
 */
using System;
using aldetor.objectives;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ObjectiveMenuEntryUI : MonoBehaviour, IPoolingAware
    {
        public Image Image;

        public Text Description;
        public Text ProgressText;
        public Text  CompletedText;

        public Text RewardText;
        public TutorialAwareButton TakeButton;

        public RectTransform ProgressBar;
        public RectTransform ProgressBarFill;
        public Vector2 FillSize;

        private ObjectiveState status;

        public event Action<ObjectiveMenuEntryUI> RewardTaken;
                
        public void SetStatus(ObjectiveState _status)
        {
            // Detaches from the previous state first, so an entry reused for another objective no
            // longer reacts to the old one.
            if (status != null)
            {
                status.ValuesUpdated -= onStatusUpdated;
                status.RewardTaken -= onRewardTaken;
            }

            status = _status;

            // A slot with no eligible objective holds null; its entry keeps its disabled button.
            if (status == null)
            {
                return;
            }

            aldetor.config.ObjectiveConfig config = status.Config;

            Image.sprite = config.Image;
            
            double target = status.NeededValue;
            double reward = config.Diamonds;

            Description.text = config.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedString(target, false));
            RewardText.text = GameUtil.DoubleToFormatedString(reward, false);

            // Builds a tutorial id from the objective type plus "_OBJECTIVE_BUTTON", giving each
            // type's take button its own id.
            TakeButton.SetTutorialId (_status.Type + "_OBJECTIVE_BUTTON");

            updateDate();

            status.ValuesUpdated += onStatusUpdated;
            status.RewardTaken += onRewardTaken;
        }

        private void onRewardTaken()
        {
            if (RewardTaken != null)
            {
                RewardTaken(this);
            }
        }

        private void onStatusUpdated()
        {
            updateDate();
        }

        private void updateDate()
        {
			// Progress is measured from the starting value, lowered to the current value if that
			// is smaller. Example: initial 20, current 50 and needed 120 give (50-20)/(120-20) =
			// 0.3, so the fill is 30% of FillSize.x; values past the target clamp to 1.
			double initial = Math.Min(status.InitialValue, status.CurrentValue);
			float easing = Mathf.Min(1, (float)((status.CurrentValue - initial) / (status.NeededValue - initial)));

			ProgressBarFill.sizeDelta = new Vector2(FillSize.x * easing, FillSize.y);

			// The objective counts as complete once CurrentValue reaches NeededValue; the take
			// button is then enabled and CompletedText replaces the count.
			if (status.NeededValue > status.CurrentValue)
			{
				CompletedText.gameObject.SetActive(false);
				ProgressText.gameObject.SetActive(true);

				ProgressText.text = GameUtil.DoubleToFormatedString(status.CurrentValue, false) + " / " + GameUtil.DoubleToFormatedString(status.NeededValue, false);

				TakeButton.GetComponent<Button>().interactable = false;
			}
			else
			{
				CompletedText.gameObject.SetActive(true);
				ProgressText.gameObject.SetActive(false);

				TakeButton.GetComponent<Button>().interactable = true;
			}
        }

        private void Start()
        {}

        private void onTakeButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (status != null) {
                // Only the manager is called here; this entry updates through the state's events.
                ObjectivesManager.Instance.TakeObjectiveReward(status);
            }
        }

        #region IPoolingAware implementation
        public void onObjectReleased(GameObject _releasedObject)
        {
            TakeButton.Clicked -= onTakeButton;

            if (status != null)
            {
                status.ValuesUpdated -= onStatusUpdated;
                status.RewardTaken -= onRewardTaken;

                status = null;
            }
        }

        private void OnDestroy()
        {
            if (status != null)
            {
                status.ValuesUpdated -= onStatusUpdated;
                status.RewardTaken -= onRewardTaken;

                status = null;
            }
        }

        public void Reset()
        {
            // A released entry stays under the screen's Content, so taking the screen from its pool
            // resets it too; unhooking first keeps one handler, or one tap takes two rewards.
            TakeButton.Clicked -= onTakeButton;
            TakeButton.Clicked += onTakeButton;

            // The button stays disabled until updateDate finds the objective complete, and an
            // empty slot keeps it disabled.
            TakeButton.GetComponent<Button>().interactable = false;
        }
        #endregion
    }
}
