/*
 * Chooses what limits seeking: nothing, elapsed time or range.
 */
namespace aldetor
{
	public enum SeekLimitType
	{
		None, Time, Range
	}
}
