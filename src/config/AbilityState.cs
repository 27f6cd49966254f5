/*
 * Lists the states an ability can be in: available, active or cooling down.
 */
namespace aldetor.config
{
	public enum AbilityState
	{
		Available,
		Active,
		Cooldown
	}
}
