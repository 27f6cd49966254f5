/*
 * Lists usable item kinds: med kits and missile storms.
 */
namespace aldetor.items
{
	public enum ItemType
	{
		MedKit,
		MissileStorm
	}
}
