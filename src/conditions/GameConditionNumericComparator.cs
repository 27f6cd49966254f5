/*
 * Comparison operators for numeric game conditions, from less through greater.
 */
namespace aldetor.conditions
{
	public enum GameConditionNumericComparator
	{
		less,
		lessOrEqual,
		equals,
		greaterOrEqual,
		greater
	}
}
