/*
 * Shows or removes a tutorial marker pointing at a named enemy or chest. To show one, it looks up
 * the enemy by TargetName first and a chest second, instantiates the Marker prefab, registers it
 * with the in-game UI, aims it at the target and stores it in the context under
 * "OBJECT_HIGHLIGHT". To remove one, it fades out the marker stored under that key and then
 * destroys it. A highlight command and a later un-highlight command thus cooperate through this
 * shared context key. OnKill repeats the same action.
 */
using System;
using aldetor.ui;
using UnityEngine;

namespace aldetor.statemachine
{
	public class HighlightObjectCmd : IStateCmd
	{
		public event System.Action Finished;
		
		public StateCmdType Type {
			get { return StateCmdType.HighlightObject; }
		}
		
		public bool Highlight;
		public TutorialTargetMarker Marker;
		public string TargetName;

		private StateMachineContext context;
		
		public void SetContext (StateMachineContext _ctx)
		{
			this.context = _ctx;
		}
		
		private void doHighlight ()
		{
			if (this.Highlight) {
				Enemy enemy = EnemyManager.Instance.GetByName (this.TargetName);
				if (enemy != null) {
					GameObject marker = (GameObject)GameObject.Instantiate (this.Marker.gameObject, Vector3.zero, Quaternion.identity);
					InGameUIController.Instance.AddTargetMarker (marker.transform);
					TutorialTargetMarker tm = marker.GetComponent<TutorialTargetMarker> ();
					tm.SetTarget (enemy.transform);
					// There is one slot per context, so a second highlight replaces the stored
					// reference. After that, only the newest marker can be faded out by this
					// command.
					this.context.StoreInContext ("OBJECT_HIGHLIGHT", tm);
				} else {
					// Chests are searched only when no enemy has the name. If neither is found, no
					// marker is created or stored.
					Chest chest = InstantBoostManager.Instance.GetByName (this.TargetName);
					if (chest != null) {
						GameObject marker = (GameObject)GameObject.Instantiate (this.Marker.gameObject, Vector3.zero, Quaternion.identity);
						InGameUIController.Instance.AddTargetMarker (marker.transform);
						TutorialTargetMarker tm = marker.GetComponent<TutorialTargetMarker> ();
						tm.SetTarget (chest.transform);
						this.context.StoreInContext ("OBJECT_HIGHLIGHT", tm);
					}
				}
			} else {
				TutorialTargetMarker marker = (this.context.GetFromContext ("OBJECT_HIGHLIGHT") as TutorialTargetMarker);
				// Unity's object truth test also rejects a marker that has already been destroyed.
				if (marker) {
					marker.FadeOut (() => {
						GameObject.Destroy (marker.gameObject);
					});
				}
			}
		}

		public void OnEnter ()
		{
			this.doHighlight ();
			if (this.Finished != null)
				this.Finished.Invoke ();
		}
		
		public void OnUpdate (float _dt)
		{
			
		}
		
		public void OnKill ()
		{
			// Repeats the highlight or removal without raising Finished.
			this.doHighlight ();
		}
		
		public void OnDrawGizmo (Transform _transform, bool _selected)
		{
			
		}

		public SerializableData Serialize ()
		{
			SerializableData data = new SerializableData (1);
			data.PushInt ((int)StateCmdType.HighlightObject);
			// The layout is the type tag, the marker, the target name and the flag. Deserialize
			// reads them back in the same order after the tag.
			data.PushGameObject (this.Marker);
			data.PushString (this.TargetName);
			data.PushBool (this.Highlight);
			return data;
		}

		public void Deserialize (SerializableData _data)
		{
			this.Marker = (TutorialTargetMarker)_data.ReadGameObject ();
			this.TargetName = _data.ReadString ();
			this.Highlight = _data.ReadBool ();
		}

		public IStateCmd Clone ()
		{
			HighlightObjectCmd cmd = new HighlightObjectCmd ();
			// The clone refers to the same marker prefab as the original.
			cmd.Marker = this.Marker;
			cmd.TargetName = this.TargetName;
			cmd.Highlight = this.Highlight;
			return cmd;
		}
	}
}
