/*
 * Pairs a follow-up CommandGroup with its conditions; ConditionMatched evaluates them with a null
 * context on every read.
 */
using System;
using aldetor.conditions;

namespace aldetor.statemachine
{
	[Serializable]
	public class CommandGroupWithCondition
	{
		public CommandGroup NextGroup;
		public GameConditionList Conditions = new GameConditionList ();

		public bool ConditionMatched {
			get {
				return Conditions.Evaluate (null);
			}
		}
	}
}
