using GalneZa.Grunt.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;

namespace GalneZa.Pebble.Client.Util
{
    /// <summary>
    /// Plain data holder for device fields. Only GetPlatform has behaviour; initialized defaults to
    /// false.
    /// </summary>
    public class DeviceInfo
    {
        // @formatter:off
        public string systemDescription;
        // int	end-user's software version
        public int sDKVersion;
        // string	end-user's device model
        public string phoneName;
        // string	end-user's device ID

        /// <summary>
        /// "Developers are strongly urged to use vendorIdentifier whenever possible" (from the docs)
        /// 
        /// vendorIdentifier is a UUID that is unique per vendor app - so we can get the Apple-assigned UUID for our app
        /// using that and use it instead of advertisingIdentifier
        /// </summary>
        public string uniqueIdentifier;
        public string carrierName;
        // string	network type: LAN, WAN, WIFI, 2G, 3G, 4G, UMTS, CDMA, EDGE
        public string networkType;
        // string	iOS 7+ device MAC address
        public string aPMacAddress;
        // string	iOS 7+ device wi-fi SSID
        public string aPSSID;
        // boolean	connected via cell
        public bool   isConnectedToCell;
        // boolean	connected via wifi
        public bool   isConnectedToWiFi;
        // string	<specific use case dependent, can leave empty>
        public string imei;
        // string	<specific use case dependent, can leave empty>
        public string referalData;
        public string phoneModel;
        // string	The preferred e-mail address for the end-user
        public string email;
        // string	The FCM or Apple APNS registration ID or Android ID of the user's device
        public string registrationID;
        public int    fullVersion;
        public int    screenSize;
        // string	unique identifier for the application build
        public string packageName;
        // string	can be empty
        public string deviceID;
        public string systemVersion;
        // string	The application version
        public string displayVersion;
        // string	<specific use case dependent, can leave empty>
        public string referralCode;
        // string	iOS 7.0+ "identifier for Advertising"
        public string advertiserID;
        // bool	Limit ad tracking state
        public bool   limitAdTracking;
        // string	two-character device's language code
        public string language;
        // string	three-character device's country code
        public string country;
        // @formatter:on

        public string signature;

        public bool initialized = false;
        
        
        /// <summary>
        /// Only iPhone and Android are mapped; editor, desktop and every other runtime return
        /// OTHER.
        /// </summary>
        public static Platform GetPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return Platform.IOS;
                case RuntimePlatform.Android:
                    return Platform.ANDROID;
                default:
                    return Platform.OTHER;
            }
        }
    }
}
