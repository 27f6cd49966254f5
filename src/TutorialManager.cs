/*
 * Keeps the tutorial's persistent key set, saved through SaveGameManager, alongside per-scene
 * state that Reset discards: one CommandGroupHandler running tutorial command groups, named
 * signals that steps set and check, and callbacks waiting for a button id. Registered buttons
 * report clicks, as does SimulateButtonClick, through onTutorialClick, which fires and drops the
 * waiting callbacks. BlockButtons narrows which ids IsButtonAllowed accepts, and TriggerTutorial,
 * called by game events once registered and after each completed group, starts the next group
 * whose conditions hold.
 */
using System;
using System.Collections.Generic;
using aldetor.savegame;
using aldetor.statemachine;
using aldetor.ui;

namespace aldetor
{
    /// <summary>
    /// Lazily created singleton for the tutorial: persistent tutorial keys, the registry of
    /// tutorial aware buttons and UI, which buttons may be pressed, signals between tutorial
    /// steps, and the tutorial command group that is running.
    /// </summary>
    public class TutorialManager : ISaveGameDataManager
    {
        [Serializable]
        public class SaveData_v01 : SaveGameDataV3
        {
            public List<string> Keys = new List<string>();

            public override int Version
            {
                get { return 1; }
            }

            public static SaveData_v01 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }

        private static TutorialManager instance;

        private List<string> keys = new List<string>();
        private readonly List<TutorialAwareButton> buttons = new List<TutorialAwareButton>();
        private readonly List<TutorialAwareUI> uis = new List<TutorialAwareUI>();
        private readonly HashSet<string> signals = new HashSet<string>();
        /// <summary>
        /// Callbacks waiting for a button id; each fires once, on the next click of that id.
        /// </summary>
        private readonly Dictionary<string, Action> waitingButtons = new Dictionary<string, Action>();
        private bool buttonsBlocked;
        private readonly List<string> allowedButtons = new List<string>();
        private CommandGroupHandler groupHandler;

        private TutorialManager()
        {
            // Keys are read from the save game first, then saveState is hooked to suspend, and
            // Reset creates the group handler that TriggerTutorial needs.
            restoreState();
            SaveGameManager.Instance.AddSuspendCallback(saveState);
            Reset();
        }

        public static TutorialManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TutorialManager();
                }
                return instance;
            }
        }

        #region Save Game Data Manager

        public bool supportsRefresh()
        {
            return true;
        }

        public void RefreshData()
        {
            restoreState();
        }

        public void SaveData()
        {
            saveState();
        }

        private void restoreState()
        {
            SaveData_v01 data = SaveData_v01.Convert(SaveGameManager.Instance.GetState(this));
            // A missing list in the stored data becomes an empty one, so the key methods need no
            // null checks.
            keys = data.Keys ?? new List<string>();
        }

        private void saveState()
        {
            SaveData_v01 data = new SaveData_v01();
            // A copy is stored, so later key changes do not alter the data object handed to the
            // store.
            data.Keys = new List<string>(keys);
            SaveGameManager.Instance.StoreSaveGame(this, data, GameContext.Instance.Playtime);
        }

        #endregion

        #region Keys

        public bool ExistsTutorialKey(string _key)
        {
            return keys.Contains(_key);
        }

        /// <summary>
        /// True adds the key, false removes it.
        /// </summary>
        public void SetTutorialKey(string _key, bool _value)
        {
            // Nothing changes and no save is scheduled when the key is already in the wanted
            // state, e.g. setting an existing key to true.
            if (_value == keys.Contains(_key))
            {
                return;
            }
            if (_value)
            {
                keys.Add(_key);
            }
            else
            {
                keys.Remove(_key);
            }
            // The save runs as a delayed job under the Tutorial aspect with a 5 second delay
            // rather than at once.
            SaveGameManager.Instance.AddDelayedStoreJob(SaveGameAspect.Tutorial, saveState, 5f);
        }

        #endregion

        #region Tutorial groups

        /// <summary>
        /// Forgets the tutorial state of the previous scene: its group, signals, waiting buttons
        /// and the button block.
        /// </summary>
        public void Reset()
        {
            // TriggerTutorial only looks at this new handler, so a group still active in the old
            // one does not block the next tutorial from starting.
            groupHandler = new CommandGroupHandler();
            groupHandler.GroupCompleted += onTutorialCompleted;
            signals.Clear();
            waitingButtons.Clear();
            UnblockButtons();
        }

        /// <summary>
        /// Game progress may fulfil the conditions of a tutorial group, so it is checked again.
        /// </summary>
        public void RegisterToGameEvents()
        {
            // Unsubscribing first keeps repeated calls from adding TriggerTutorial twice, which
            // would run it twice per event.
            GameProgressManager.Instance.SectorChanged -= TriggerTutorial;
            GameProgressManager.Instance.EnemyKilled -= TriggerTutorial;

            GameProgressManager.Instance.SectorChanged += TriggerTutorial;
            GameProgressManager.Instance.EnemyKilled += TriggerTutorial;
        }

        /// <summary>
        /// Starts the next tutorial group whose conditions hold, unless one is running already.
        /// </summary>
        public void TriggerTutorial()
        {
            // Only one group runs at a time; a call while the handler is busy is dropped, and
            // onTutorialCompleted tries again once that group ends.
            if (groupHandler.State != CommandGroupHandler.HandlerState.NoGroupActive)
            {
                return;
            }
            CommandGroup group = CommandGroupHelper.Instance.GetNextTutorialGroup();
            if (group != null)
            {
                // The empty callback means nothing extra runs from here; the next group is started
                // by onTutorialCompleted.
                groupHandler.ActivateGroup(group, -1, () => { });
            }
        }

        private void onTutorialCompleted(CommandGroupHandler _handler)
        {
            // Chains groups: each finished group immediately looks for the next one whose
            // conditions now hold.
            TriggerTutorial();
        }

        #endregion

        #region Buttons and UI

        public void RegisterButton(TutorialAwareButton _button)
        {
            // Subscribing only on first registration, and unsubscribing only when the button was
            // listed, keeps the click handler paired with list membership.
            if (!buttons.Contains(_button))
            {
                buttons.Add(_button);
                _button.TutorialClick += onTutorialClick;
            }
        }

        public void UnregisterButton(TutorialAwareButton _button)
        {
            if (buttons.Remove(_button))
            {
                _button.TutorialClick -= onTutorialClick;
            }
        }

        public void RegisterUI(TutorialAwareUI _ui)
        {
            if (!uis.Contains(_ui))
            {
                uis.Add(_ui);
            }
        }

        public void UnregisteUI(TutorialAwareUI _ui)
        {
            uis.Remove(_ui);
        }

        public void ActivateUI(string _uiId)
        {
            // Iterates a copy so a UI that registers or unregisters during activation does not
            // break the loop; every UI with the id is activated, and null entries are skipped.
            foreach (TutorialAwareUI ui in uis.ToArray())
            {
                if (ui != null && ui.TutorialId == _uiId)
                {
                    ui.ActivateUI();
                }
            }
        }

        public void HighlightTutorialUI(string _uiId, bool _highlight)
        {
            foreach (TutorialAwareUI ui in uis.ToArray())
            {
                if (ui != null && ui.TutorialId == _uiId)
                {
                    ui.SetHighlight(_highlight);
                }
            }
        }

        /// <summary>
        /// While blocked, only the allowed ids and the buttons a tutorial step waits for can be
        /// pressed.
        /// </summary>
        public bool IsButtonAllowed(string _buttonId)
        {
            // Example: after BlockButtons with shop allowed and a step waiting on upgrade, both
            // ids pass and every other id is refused; a null id passes only when unblocked or when
            // null is in the allowed list.
            return !buttonsBlocked || allowedButtons.Contains(_buttonId) || (_buttonId != null && waitingButtons.ContainsKey(_buttonId));
        }

        public void BlockButtons(List<string> _allowedButtons)
        {
            buttonsBlocked = true;
            allowedButtons.Clear();
            // The ids are copied, so later changes to the caller's list do not affect blocking;
            // the list must not be null.
            allowedButtons.AddRange(_allowedButtons);
        }

        public void UnblockButtons()
        {
            buttonsBlocked = false;
            allowedButtons.Clear();
        }

        public void WaitForTutorialButton(string _buttonId, Action _onClicked)
        {
            Action waiting;
            waitingButtons.TryGetValue(_buttonId, out waiting);
            // Delegates combine, so several waiters on one id all run on the next click; for a new
            // id the stored value starts as null and null plus the callback is the callback alone.
            waitingButtons[_buttonId] = waiting + _onClicked;
        }

        /// <summary>
        /// Acts like a click of a tutorial button with this id, for taps that are no buttons.
        /// </summary>
        public void SimulateButtonClick(string _buttonId)
        {
            onTutorialClick(_buttonId);
        }

        private void onTutorialClick(string _buttonId)
        {
            Action waiting;
            if (_buttonId != null && waitingButtons.TryGetValue(_buttonId, out waiting))
            {
                // The entry is removed before the callbacks run, so a callback may wait on the
                // same id again and that wait is kept for the following click.
                waitingButtons.Remove(_buttonId);
                waiting();
            }
        }

        #endregion

        #region Signals

        public void SetSignal(string _signal)
        {
            // Signals are a set: setting one twice is the same as once, and Reset clears them all.
            signals.Add(_signal);
        }

        public void ClearSignal(string _signal)
        {
            signals.Remove(_signal);
        }

        public bool CheckSignal(string _signal)
        {
            return signals.Contains(_signal);
        }

        #endregion
    }
}
