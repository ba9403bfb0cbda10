using System;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            TestScene.Reset();
        }

        [Fact]
        public void NewGameSetsUpTheEmpireAndAsksForAnAvatar()
        {
            TestScene.CreateMainScene();

            Assert.Equal(10, TestScene.Empire.Businesses.Count);
            Assert.Equal(1, TestScene.Empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.Equal(6, TestScene.Empire.Resources.Count);
            Assert.Equal(MainTutorialStep.CHOOSE_AVATAR, TestScene.User.MainTutorialStep);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ChooseAvatarPopupView>());
        }
    }
}
