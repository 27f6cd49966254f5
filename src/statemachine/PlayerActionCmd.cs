/*
 * Acts on global player-side objects rather than on the context object. Depending on ActionType,
 * it fires the player's missile launcher, closes the main menu or resets abilities, and then
 * raises Finished. Because the context is never used, SetContext is empty.
 */
using System;

using aldetor.config;
using aldetor.ui;

using UnityEngine;

namespace aldetor.statemachine {
	public class PlayerActionCmd : IStateCmd {

		public enum PlayerActionType {
			ShootRocket,
			CloseMenu,
			ResetAbilities
		}
		public PlayerActionType ActionType;

		public PlayerActionCmd() {
		}

		public event Action Finished;


		public StateCmdType Type {
			get {
				return StateCmdType.PlayerAction;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
		}

		public void OnEnter() {
			if(ActionType == PlayerActionType.ShootRocket) {
				PlayerShip player = GameObject.FindObjectOfType<PlayerShip>();
				MissileLauncher ml = player.GetComponentInChildren<MissileLauncher>();
				ml.Shoot(null);
			}

			if(ActionType == PlayerActionType.CloseMenu) {
                MainMenu mm = GameObject.FindObjectOfType<MainMenu>();
				// Unity's implicit bool conversion makes this false when no menu was found or it
				// has been destroyed.
				if (mm) {
					mm.CloseMenu();
				}			
            }

			if(ActionType == PlayerActionType.ResetAbilities) {
				AbilityManager am = AbilityManager.Instance;
				am.ResetAbilities();
			}

            // Raised in the same call, so the owning machine advances immediately.
            if (Finished != null) {
				Finished();
			}
		}

		public void OnUpdate(float _dt) {
		}

		public void OnKill() {
		}

		public void OnDrawGizmo(Transform _transform, bool _selected) {
		}

		public SerializableData Serialize() {
			SerializableData res = new SerializableData(1);
			res.PushInt((int)StateCmdType.PlayerAction);
			res.PushInt((int)ActionType);

			return res;
		}

		public void Deserialize(SerializableData _data) {
			ActionType = (PlayerActionType)_data.ReadInt();
		}

		public IStateCmd Clone() {
			PlayerActionCmd cmd = new PlayerActionCmd();
			cmd.ActionType = ActionType;

			return cmd;
		}
	}
}
