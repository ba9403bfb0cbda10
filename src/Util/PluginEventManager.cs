/*
 * Turns incoming string messages into typed static events and, while the component is enabled,
 * hooks DeviceInfoHelper's handlers to them.
 */
using UnityEngine;

namespace GalneZa.Pebble.Client.Util
{
	internal class PluginEventManager : MonoBehaviour
	{
		private static readonly char[] ARG_SEPARATOR = new char[1] { '|' };

		public static event System.Action<string> installEvent;

		public static event System.Action<string, bool> obtainAdvertisingIdEvent;

		private void OnEnable()
		{
			// Each enabled instance adds its own subscription, so the handlers run once per
			// enabled instance until OnDisable removes them.
			installEvent += DeviceInfoHelper.OnInstall;
			obtainAdvertisingIdEvent += DeviceInfoHelper.OnObtainedAdvertisingId;
		}

		private void OnDisable()
		{
			installEvent -= DeviceInfoHelper.OnInstall;
			obtainAdvertisingIdEvent -= DeviceInfoHelper.OnObtainedAdvertisingId;
		}

		private void OnInstall(string installReferrer)
		{
			if (PluginEventManager.installEvent != null)
			{
				PluginEventManager.installEvent(installReferrer);
			}
		}

		private void OnObtainAdvertisingId(string arg)
		{
			if (PluginEventManager.obtainAdvertisingIdEvent != null)
			{
				// The message is a flag, '|', then the id; two parts at most keep later '|' in the
				// id, so "true|a|b" gives id "a|b" and "false" gives an empty id.
				string[] parts = arg.Split(ARG_SEPARATOR, 2);
				bool isLimited = bool.Parse(parts[0]);
				string advertisingId = string.Empty;
				if (parts.Length > 1)
				{
					advertisingId = parts[1];
				}
				PluginEventManager.obtainAdvertisingIdEvent(advertisingId, isLimited);
			}
		}
	}
}
