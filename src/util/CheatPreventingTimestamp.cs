using System;
using UnityEngine;

namespace aldetor.util
{
	/// <summary>
	/// A UTC point in time. Time measured from a stamp taken in this session uses the engine's
	/// real-time clock, which moving the device clock cannot change; a stamp from an earlier
	/// session falls back to the wall clock, and never counts negative time.
	/// </summary>
	public class CheatPreventingTimestamp
	{
		private DateTime timestamp;

		/// <summary>
		/// Time.realtimeSinceStartup at UpdateTimeStamp; negative while the stamp is not from this
		/// session.
		/// </summary>
		private float realtime = -1f;

		public CheatPreventingTimestamp() : this(DateTime.UtcNow)
		{
		}

		public CheatPreventingTimestamp(DateTime _timestamp)
		{
			timestamp = _timestamp;
		}

		public DateTime GetTimestamp()
		{
			return timestamp;
		}

		public void UpdateTimeStamp()
		{
			timestamp = DateTime.UtcNow;
			realtime = Time.realtimeSinceStartup;
		}

		public double GetSecondsTillNow()
		{
			if (realtime >= 0f)
			{
				return Math.Max(0.0, Time.realtimeSinceStartup - realtime);
			}
			return Math.Max(0.0, (DateTime.UtcNow - timestamp).TotalSeconds);
		}
	}
}
