/*
 * Checks device-side code when no native plugin is present. It covers DeviceInfo population and
 * plugin events that a PluginEventManager receives by message name and stores in
 * DeviceInfoHelper.DeviceInfo. It also covers the DebugMode overlays under different build modes
 * and AnimateUVs scrolling a RawImage background.
 */
using System;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Android;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DeviceTests
    {
        public DeviceTests()
        {
            TestScene.Reset();
        }

        [Fact]
        public void PluginIsAbsentHereAndItsEventsReachDeviceInfo()
        {
            // Without the plugin, populating the info leaves the advertiser ID null, and the
            // platform reads OTHER.
            DeviceInfo untouched = new DeviceInfo();
            DeviceInfo_Android.populateDeviceInfo(untouched);
            Assert.Null(untouched.advertiserID);
            Assert.Null(DeviceInfo_Android.getPrimaryEmail());
            Assert.Equal(Platform.OTHER, DeviceInfo.GetPlatform());

            GameObject plugin = new GameObject("Plugin Events");
            plugin.AddComponent<PluginEventManager>();
            // The events are sent by method name. The referral text and the advertising ID are
            // expected in DeviceInfoHelper.DeviceInfo, with the True before the bar setting
            // limitAdTracking.
            plugin.SendMessage("OnInstall", "utm_source=store");
            plugin.SendMessage("OnObtainAdvertisingId", "True|abc");

            Assert.Equal("utm_source=store", DeviceInfoHelper.DeviceInfo.referalData);
            Assert.Equal("abc", DeviceInfoHelper.DeviceInfo.advertiserID);
            Assert.True(DeviceInfoHelper.DeviceInfo.limitAdTracking);
            Assert.Null(DeviceInfoHelper.DeviceInfo.email);
        }

        [Fact]
        public void AdvertisingIdArgumentSplitsOnceAndNeedsABooleanFlag()
        {
            GameObject plugin = new GameObject("Plugin Events");
            plugin.AddComponent<PluginEventManager>();

            // Only the first bar splits the argument, so a|b stays whole. With no bar the ID reads
            // empty, and a flag such as yes raises FormatException through SendMessage.
            plugin.SendMessage("OnObtainAdvertisingId", "False|a|b");
            Assert.Equal("a|b", DeviceInfoHelper.DeviceInfo.advertiserID);
            Assert.False(DeviceInfoHelper.DeviceInfo.limitAdTracking);
            plugin.SendMessage("OnObtainAdvertisingId", "True");
            Assert.Equal("", DeviceInfoHelper.DeviceInfo.advertiserID);
            Assert.Throws<FormatException>(() => plugin.SendMessage("OnObtainAdvertisingId", "yes|x"));
        }

        [Fact]
        public void DevOverlaysStayOffInTheReleaseBuildAndTheBackgroundScrolls()
        {
            // The overlays start inactive and are switched on only after FPS and DebugMenu are
            // assigned, so enabling runs with both references set.
            GameObject overlays = new GameObject("Debug Mode");
            overlays.SetActive(false);
            DebugMode debugMode = overlays.AddComponent<DebugMode>();
            debugMode.FPS = new GameObject("FPS");
            debugMode.DebugMenu = new GameObject("Debug Menu");
            debugMode.FPS.SetActive(false);
            debugMode.DebugMenu.SetActive(false);
            overlays.SetActive(true);

            Assert.False(BuildOptions.DevToolsEnabled);
            Assert.False(debugMode.FPS.activeSelf);
            Assert.False(debugMode.DebugMenu.activeSelf);
            try
            {
                // A build mode set at startup applies its settings.
                BuildOptions.BUILD_MODE = BuildOptions.BuildMode.Live_Dev;
                // Turning the object off and on again makes DebugMode apply the build mode set
                // above.
                overlays.SetActive(false);
                overlays.SetActive(true);
                Assert.True(debugMode.FPS.activeSelf);
                Assert.Equal(BuildOptions.ServerType.LIVE, BuildOptions.Server);
            }
            finally
            {
                // Restoring the release build leaves later tests with the default build mode.
                BuildOptions.BUILD_MODE = BuildOptions.BuildMode.Live_Release;
            }

            // A 256x128 texture in a 512x512 rect tiles 512/256 = 2 times across and 512/128 = 4
            // times down, which the uvRect size checks below expect.
            RawImage background = TestScene.Add<RawImage>(null, "Background");
            background.texture = new Texture(256, 128);
            background.rectTransform.rect = new Rect(0f, 0f, 512f, 512f);
            background.gameObject.AddComponent<AnimateUVs>();
            TestScene.Frames(1);
            // The starting x is read after the first frame, and it must decrease over the three
            // frames that follow.
            float startX = background.uvRect.x;
            TestScene.Frames(3);

            Assert.Equal(2f, background.uvRect.width);
            Assert.Equal(4f, background.uvRect.height);
            Assert.True(background.uvRect.x < startX);
        }
    }
}
