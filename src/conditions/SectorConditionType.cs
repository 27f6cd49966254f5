/*
 * Lists sector values a condition can test, such as current and highest sector.
 */
namespace aldetor.conditions
{
	public enum SectorConditionType
	{
		EnemiesLeft,
		CurrentSector,
		HighestSector,
		Ascensions
	}
}
