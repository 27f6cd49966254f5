/*
 * Comparison choices for boolean game conditions: is true or is false.
 */
namespace aldetor.conditions
{
	public enum GameConditionBooleanComparator
	{
		isTrue,
		isFalse,
	}
}
