/*
 * Holds an ordered list of state commands and makes it storable through Unity serialization.
 * Before serializing, each command writes itself into a SerializableData. After deserializing, the
 * leading int of each blob picks the concrete command class, and that class then reads its own
 * fields. Commands are typed as an interface, so SerializedCommands is the form that persists and
 * Commands is rebuilt from it. Clone gives a fresh command sequence for one run, and GetCommands
 * filters by type. The two empty subclasses are distinct serializable types with the same
 * behaviour.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace aldetor.statemachine {
	[System.Serializable]
    public class ProjectileWeaponStateCmdList : StateCmdList
    {
    }

	[System.Serializable]
	public class LaserWeaponStateCmdList : StateCmdList { }

	[System.Serializable]
    public class StateCmdList : ISerializationCallbackReceiver
    {
        public int DataVersion;

        public List<IStateCmd> Commands = new List<IStateCmd>();
        public List<SerializableData> SerializedCommands = new List<SerializableData>();

        /// <summary>
        /// Maps a type tag to a new, empty command of that class; any tag without a branch here
        /// gives null.
        /// </summary>
        private IStateCmd lookupStateCmd(StateCmdType _type)
        {
            if (_type == StateCmdType.Wait)
            {
                return new WaitCmd();
            }
            if (_type == StateCmdType.MoveOnSpline)
            {
                return new MoveOnSplineCmd();
			}
            if (_type == StateCmdType.Spawn)
            {
				return new SpawnCmd();
            }
            if (_type == StateCmdType.TweenTo)
            {
                return new TweenToCmd();
			}
			if (_type == StateCmdType.TutorialPopup) {
				return new TutorialPopupCmd();
			}
			if (_type == StateCmdType.ChangeGameState) {
				return new ChangeGameStateCmd();
			}
			if (_type == StateCmdType.HighlightObject) {
				return new HighlightObjectCmd();
			}
			if (_type == StateCmdType.PlayerAction) {
				return new PlayerActionCmd();
			}
			if (_type == StateCmdType.SetTutorial) {
				return new SetTutorialCmd();
			}
			if (_type == StateCmdType.HighlightUI) {
				return new HighlightUICmd();
			}
			if (_type == StateCmdType.ActivateUI) {
				return new ActivateUICmd();
			}
			if (_type == StateCmdType.BlockButtons) {
				return new BlockButtonsCmd();
			}
			if (_type == StateCmdType.UnblockButtons) {
				return new UnblockButtonsCmd();
			}
			if (_type == StateCmdType.TriggerGroup) {
				return new TriggerGroupCmd();
			}
			if (_type == StateCmdType.WaitForButton) {
				return new WaitForButtonCmd();
			}
			if (_type == StateCmdType.WaitForCondition) {
				return new WaitForConditionCmd();
			}
			if (_type == StateCmdType.TrackEvent) {
				return new TrackEventCmd();
			}
			if (_type == StateCmdType.Label) {
				return new LabelCmd();
			}
			if (_type == StateCmdType.Jump) {
				return new JumpCmd();
			}
			if (_type == StateCmdType.AssignAbility) {
				return new AssignAbilityCmd();
			}
			if (_type == StateCmdType.TriggerAnimator) {
				return new TriggerAnimatorCmd();
			}
			if (_type == StateCmdType.LaunchProjectile) {
				return new LaunchProjectileCmd();
			}
			if (_type == StateCmdType.SpawnSubCommandGroup) {
				return new SpawnSubCommandGroupCmd();
			}
			if (_type == StateCmdType.WaitForSubCommandGroup) {
				return new WaitForSubCommandGroupCmd();
			}
			if (_type == StateCmdType.BossAction) {
				return new BossActionCmd();
			}
			if (_type == StateCmdType.LaserBeam) {
				return new LaserBeamCmd();
			}
			if (_type == StateCmdType.ContextVariable) {
				return new ContextVariableCmd();
			}
			if (_type == StateCmdType.SelfDestruct) {
				return new SelfDestructCmd();
			}
			if (_type == StateCmdType.Signal) {
				return new SignalCmd();
			}
			if (_type == StateCmdType.WaitForSignal) {
				return new WaitForSignalCmd();
			}
			if (_type == StateCmdType.Wallet) {
				return new WalletCmd();
			}

			return null;
        }

		public void OnBeforeSerialize()
		{
			// Rebuilt from scratch on each call so the stored form matches Commands exactly, with
			// no stale entries.
			SerializedCommands.Clear();

			for (int i = 0; i < Commands.Count; i++)
			{
				SerializableData serialData = Commands[i].Serialize();
				SerializedCommands.Add(serialData);
			}
		}

		public void OnAfterDeserialize()
		{
			// Commands is rebuilt entirely from the stored blobs, dropping whatever was there
			// before.
			Commands.Clear();

			for (int i = 0; i < SerializedCommands.Count; i++)
			{
                SerializableData serialData = SerializedCommands[i];

				// Rewinds first so the tag is read from the start of the blob regardless of any
				// earlier reads.
				serialData.ResetReader();
                // Each command's Serialize pushes its type tag first, so this int selects the
                // class and Deserialize continues from the next value.
                StateCmdType cmdType = (StateCmdType)serialData.ReadInt();

				IStateCmd newCmd = lookupStateCmd(cmdType);
				// Unknown tags are skipped silently, so Commands can end up shorter than
				// SerializedCommands.
				if (newCmd != null)
				{
					newCmd.Deserialize(serialData);
					Commands.Add(newCmd);
				}                
            }
        }


        /// <summary>
        /// Each command's Clone creates a new object but copies field values as they are, so
        /// reference fields such as MoveOnSplineCmd's Points list or prefabs stay shared.
        /// </summary>
        public List<IStateCmd> Clone()
        {
            List<IStateCmd> commandList = new List<IStateCmd>();

			for(int i = 0; i < Commands.Count; i++)
			{
				commandList.Add(Commands[i].Clone());
            }

			return commandList;
        }

		/// <summary>
		/// Returns the commands assignable to T in list order, or an empty list when there are
		/// none.
		/// </summary>
		public List<T> GetCommands<T>() where T : class
		{
			List<T> commandList = new List<T>();

			for (int i = 0; i < Commands.Count; i++)
			{
				if(Commands[i] is T)
				{
					commandList.Add((T)Commands[i]);
				}
			}

			return commandList;
		}
    }    
}
