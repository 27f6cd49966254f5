/*
 * Contract for objects that run a self check and report its outcome as a bool.
 */
using UnityEngine;

namespace aldetor.debug
{
	public interface ISanityCheck
	{
		bool DoSanityCheck();
	}
}
