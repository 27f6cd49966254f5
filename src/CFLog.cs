using UnityEngine;

namespace aldetor
{
	/// <summary>
	/// Log of the backend client's login steps.
	/// </summary>
	public static class CFLog
	{
		public static void Log(string _msg)
		{
			Debug.Log(_msg);
		}
	}
}
