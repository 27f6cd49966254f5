/*
 * Lists tutorial condition kinds; the only kind tests whether a key exists.
 */
namespace aldetor.conditions
{
	public enum TutorialConditionType
	{
		KeyExists
	}
}
