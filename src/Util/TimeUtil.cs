using System;
using UnityEngine;

namespace GalneZa.Pebble.Client.Util
{
	internal class TimeUtil
	{
		public static long GetMsTime()
		{
			// The value is local time counted from year 1.
			return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
		}
	}
}
