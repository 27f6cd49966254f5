/*
 * Lists ship color styles, including two black-based combinations.
 */
namespace aldetor.config
{
	public enum ShipColorStyle
	{
		Black,
		Blue,
		Green,
		Grey,
		Red,
		Yellow,
		BlackYellow,
		BlackRed
	}
}
