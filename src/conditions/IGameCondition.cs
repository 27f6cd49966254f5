/*
 * Contract for a condition evaluated against a state machine context and round-tripped through
 * SerializableData.
 */
using aldetor.statemachine;

namespace aldetor.conditions
{
	public interface IGameCondition
	{
		bool Evaluate( StateMachineContext _ctx );
		
		SerializableData Serialize();
		
		void Deserialize( SerializableData _data );
	}
}
