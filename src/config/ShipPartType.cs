/*
 * Lists ship part slots, from cockpit and jet through machine gun and missile.
 */
namespace aldetor.config
{
	public enum ShipPartType 
	{
		Cockpit,
		Jet,
		Wing,
		Trail,
		MG,
		Missile	
	}
}
