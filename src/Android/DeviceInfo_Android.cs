/*
 * Bridges to a Java device-info plugin through Unity's JNI wrappers. The static constructor
 * fetches the plugin singleton once and hands it the current activity. Each public method first
 * checks that the app runs on Android and that the plugin was found. When either check fails, the
 * method returns null or 0, or does nothing, rather than making a Java call.
 */
using System;
using UnityEngine;
using GalneZa.Pebble.Client.Util;

namespace GalneZa.Pebble.Client.Android
{
    public class DeviceInfo_Android
    {
	    private static AndroidJavaObject plugin;

        static DeviceInfo_Android()
	{
		Debug.Log("DeviceInfo_Android: Initializing class");
		// The constructor runs on whichever thread first touches the class, so that thread is
		// attached to the JVM before any Java call is made.
		AndroidJNI.AttachCurrentThread();
		using (var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (var pluginClass = new AndroidJavaClass("com.ixrarex.potprofit.unityplugin.DeviceInfoPlugin"))
		{
			var activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
			
			// If the lookup yields no object, plugin stays null and every public method below
			// takes its early-return path for the rest of the process.
			plugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
			if (plugin != null) {
				plugin.Call("setContext", activity, true);	
				Debug.Log("DeviceInfo_Android: Plugin context set");
			} else {
				Debug.Log("DeviceInfo_Android: Error! Plugin was not found");
			}
			
		}
	}

        private static bool IsPluginAvailable()
	{
		if (Application.platform != RuntimePlatform.Android)
			return false;
		if (plugin == null)
			return false;
		return true;
	}

	// Gets the primary email from the device
	public static string getPrimaryEmail()
	{
        if (!IsPluginAvailable())
            return null;

		Debug.Log("DeviceInfo_Android: Obtaining Primary");
		string primary = string.Empty;
		try
		{
			// A Java-side failure is caught and logged, and the method then returns the empty
			// string it started with, which differs from the null returned when no plugin is
			// available.
			primary = plugin.Call<string>("getDevicePrimaryEmail");
		}
		catch (Exception)
		{
			Debug.LogError("DeviceInfo_Android: Error! Unable to retrieve primary");
		}
		return primary;
	}
	
	public static int getSystemVolume(){
        if (!IsPluginAvailable())
            return 0;

        // Volume comes from a static method on the plugin class, not from the instance, so each
        // call makes a new class handle that the using block releases; exceptions are not caught
        // here.
        using (var pluginClass = new AndroidJavaClass("com.ixrarex.potprofit.unityplugin.DeviceInfoPlugin"))
		{
			return pluginClass.CallStatic<int>("getSystemVolume");
		}
	}

	// Populates the data of a Device Info instance.
	public static void populateDeviceInfo(GalneZa.Pebble.Client.Util.DeviceInfo info)
	{
        Debug.Log("DeviceInfo_Android: populateDeviceInfo");

        if (!IsPluginAvailable())
            return;

		// These calls run in order with no try/catch, so if one throws, fields set before it keep
		// their new values and the rest keep whatever info already held.
		info.advertiserID		= plugin.Call<string>("getAdvertisingIdentifier");
		info.aPMacAddress 		= plugin.Call<string>("getaPMacAddress");
		info.aPSSID		 		= plugin.Call<string>("getaPSSID");
		info.carrierName		= plugin.Call<string>("getCarrierName");
		info.deviceID			= plugin.Call<string>("getDeviceID");
		info.displayVersion		= plugin.Call<string>("getDisplayVersion");
		info.email				= plugin.Call<string>("getEmail");
		info.fullVersion		= plugin.Call<int>("getFullVersion");
		info.imei				= plugin.Call<string>("getImei");
		info.isConnectedToCell	= plugin.Call<bool>("isConnectedToCell");
		info.isConnectedToWiFi	= plugin.Call<bool>("isConnectedToWiFi");
		info.limitAdTracking	= plugin.Call<bool>("limitAdTracking");
		info.networkType		= plugin.Call<string>("getNetworkType");
		info.packageName		= plugin.Call<string>("getPackageName");
		info.phoneModel			= plugin.Call<string>("getPhoneModel");
        info.phoneName = plugin.Call<string>("getPhoneName");
		info.referalData		= plugin.Call<string>("getReferalData");
		info.referralCode		= plugin.Call<string>("getReferralCode");
		info.registrationID		= plugin.Call<string>("getRegistrationID");
		info.screenSize			= plugin.Call<int>("getScreenSize");
		info.sDKVersion			= plugin.Call<int>("getsDKVersion");
		info.systemDescription	= plugin.Call<string>("getSystemDescription");
        info.systemVersion = plugin.Call<string>("getSystemVersion");
		info.uniqueIdentifier	= plugin.Call<string>("getUniqueIdentifier");
		info.language			= plugin.Call<string>("getLocaleLanguage");
		info.country			= plugin.Call<string>("getLocaleCountry");
		info.signature			= plugin.Call<string>("getSignature");
        info.referalData        = plugin.Call<string>("getReferalData");
	}
    }
}
