using GalneZa.Pebble.Client.Android;
using GalneZa.Pebble.GameServerNotifications.Messages;

namespace GalneZa.Pebble.Client.Util
{
    /// <summary>
    /// Holds the device's DeviceInfo. On Android its first use fills it from the plug-in; the
    /// plug-in's events add the install referrer and the advertising id.
    /// </summary>
    public static class DeviceInfoHelper
    {
        private static readonly DeviceInfo info = new DeviceInfo();

        public static DeviceInfo DeviceInfo
        {
            get
            {
                if (!info.initialized)
                {
                    if (DeviceInfo.GetPlatform() == Platform.ANDROID)
                    {
                        DeviceInfo_Android.populateDeviceInfo(info);
                    }
                    info.initialized = true;
                }
                return info;
            }
        }

        public static void OnInstall(string installReferrer)
        {
            DeviceInfo.referalData = installReferrer;
        }

        public static void OnObtainedAdvertisingId(string advertisingId, bool isLimited)
        {
            DeviceInfo.advertiserID = advertisingId;
            DeviceInfo.limitAdTracking = isLimited;
        }
    }
}
