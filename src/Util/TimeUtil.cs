using System;
using UnityEngine;

namespace GalneZa.Pebble.Client.Util
{
	internal class TimeUtil
	{
		public static long GetMsTime()
		{
			// One tick is 100 ns, so dividing by 10000 gives milliseconds. The value is local time
			// counted from year 1.
			return DateTime.Now.Ticks / 10000;
		}
	}
}
