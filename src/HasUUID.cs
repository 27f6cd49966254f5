/*
 * Contract for objects that can return a unique identifier as a string.
 */
namespace aldetor
{
	public interface HasUUID
	{
		string GetUUID();
	}
}
