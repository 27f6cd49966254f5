/*
 * Contract for state machine commands: they take a context, are entered, updated with a delta,
 * killed, signal Finished, draw gizmos, serialize and clone.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
	public interface IStateCmd
	{
		event Action Finished;
		
		StateCmdType Type { get; }
		
		void SetContext( StateMachineContext _ctx );
		
		void OnEnter();

		void OnUpdate( float _dt );

		void OnKill();
		
		void OnDrawGizmo( Transform _transform, bool _selected );
		
		SerializableData Serialize();
		
		void Deserialize( SerializableData _data );

		IStateCmd Clone();
	}
}
