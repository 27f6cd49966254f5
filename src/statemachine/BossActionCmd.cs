/*
 * Performs one instant action on the Enemy attached to the context's game object. The action turns
 * its shield on or off, turns weapons whose Identifier matches on or off, or sets whether the
 * player can target it. OnEnter always raises Finished, even when there is no context, no object
 * or no Enemy, so the state machine moves on either way. Serialize writes the command type tag,
 * the action and the identifier, while Deserialize reads only the last two. The caller must
 * therefore already have consumed the type tag.
 */
using System;
using aldetor.util;
using UnityEngine;

namespace aldetor.statemachine
{
	public class BossActionCmd : IStateCmd
	{
		public enum BossActionType
		{
			ActivateShield,
			DeactivateShield,
			ActivateWeapon,
			DeactivateWeapon,
			MarkNotTargetable,
			MarkTargetable
		}

		public event System.Action Finished;

		public StateCmdType Type
		{
			get { return StateCmdType.BossAction; }
		}

		public BossActionType ActionType;
		/// <summary>
		/// Used only by the weapon actions. It is compared exactly with each Weapon.Identifier, and
		/// every match is toggled, not just the first.
		/// </summary>
		public string Identifier;

		private StateMachineContext ctx;

		public void SetContext (StateMachineContext _ctx)
		{
			this.ctx = _ctx;
		}

		public void OnEnter ()
		{
			if (this.ctx != null) {
				GameObject go = this.ctx.ContextGameObject;
				if (go != null) {

					if (this.ActionType == BossActionType.ActivateShield) {
						Enemy enemy = go.GetComponent<Enemy> ();
						if (enemy != null) {
							enemy.ActivateShield ();
						}
					}
					if (this.ActionType == BossActionType.DeactivateShield) {
						Enemy enemy = go.GetComponent<Enemy> ();
						if (enemy != null) {
							enemy.DeactivateShield ();
						}
					}
					if (this.ActionType == BossActionType.ActivateWeapon) {
						Enemy enemy = go.GetComponent<Enemy> ();
						if (enemy != null) {
							// GetComponentsInChildren also searches the enemy's own object, and by
							// default it skips inactive weapons.
							Weapon[] ws = enemy.GetComponentsInChildren<Weapon> ();
							for (int i = 0; i < ws.Length; i++) {
								if (ws [i].Identifier == this.Identifier) {
									ws [i].ActivateWeapon ();
								}
							}
						}
					}
					if (this.ActionType == BossActionType.DeactivateWeapon) {
						Enemy enemy = go.GetComponent<Enemy> ();
						if (enemy != null) {
							Weapon[] ws = enemy.GetComponentsInChildren<Weapon> ();
							for (int i = 0; i < ws.Length; i++) {
								if (ws [i].Identifier == this.Identifier) {
									ws [i].DeactivateWeapon ();
								}
							}
						}
					}

					if (this.ActionType == BossActionType.MarkNotTargetable) {
						Enemy enemy = go.GetComponent<Enemy> ();
						if (enemy != null) {
							enemy.SetPlayerTargetable (false);
						}
					}
					
					if (this.ActionType == BossActionType.MarkTargetable) {
						Enemy enemy = go.GetComponent<Enemy> ();
						if (enemy != null) {
							enemy.SetPlayerTargetable (true);
						}
					}
				
				}
			}
			
			// Raised unconditionally, so a missing target never stalls the sequence.
			if (this.Finished != null)
				this.Finished.Invoke ();
		}

		public void OnUpdate (float _dt)
		{

		}

		public void OnKill ()
		{
			
		}

		public void OnDrawGizmo (Transform _transform, bool _selected)
		{
			
		}

		public SerializableData Serialize ()
		{
			SerializableData data = new SerializableData (1);
			data.PushInt ((int)StateCmdType.BossAction);
			data.PushInt ((int)ActionType);
			data.PushString (this.Identifier);
			return data;
		}

		public void Deserialize (SerializableData _data)
		{
			// The type tag pushed first by Serialize must already have been read, or the fields
			// shift by one value.
			this.ActionType = (BossActionType)_data.ReadInt ();
			this.Identifier = _data.ReadString ();
		}

		public IStateCmd Clone ()
		{
			// Only the configuration is copied, not the context, so SetContext must be called on
			// the clone before OnEnter.
			BossActionCmd cmd = new BossActionCmd ();
			cmd.ActionType = this.ActionType;
			cmd.Identifier = this.Identifier;
			return cmd;
		}
	}
}
