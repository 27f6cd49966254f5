/*
 * Pairs a Prefetchable prefab with the number of instances to prefetch.
 */
namespace aldetor
{
	public struct PrefetchInfo
	{
		public Prefetchable Prefab;
		public int Count;
	}
}
