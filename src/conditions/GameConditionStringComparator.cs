/*
 * Comparison choices for string game conditions: equal or not equal.
 */
namespace aldetor.conditions
{
	public enum GameConditionStringComparator
	{
		Equals,
		NotEquals
	}
}
