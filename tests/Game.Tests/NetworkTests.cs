/*
 * Tests the client's network path against a GameServer.Server that logs what it receives, or
 * against a bare TcpListener that plays the server by hand through GruntFrame. The tests cover
 * stats sent on a purchase, NetworkProvider connect and reconnect, address parsing, boot data
 * applied on connect, the save data round trip, and diamond upgrades accepted or refused by the
 * server. WaitFor alternates short sleeps with frames until a condition holds. The client's live
 * provider is reached by reflection so that every finally block can stop it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GalneZa.Grunt;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Tutorial;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Handed to each Server so the tests can search its output with Logged. xUnit builds the
        /// class anew for each test, so each test starts with an empty log.
        /// </summary>
        private readonly StringWriter log = new StringWriter();

        public NetworkTests()
        {
            TestScene.Reset();
        }

        [Fact]
        public void StatsReachTheServerStandIn()
        {
            Server server = new Server(log);
            try
            {
                // Start is given port 0, and its result is used as the port in the client's
                // address.
                TestScene.CreateMainScene("127.0.0.1:" + server.Start(0));
                Assert.True(WaitFor(Connected));
                TestScene.Empire.Cash = 10;
                TestScene.Frames(2);

                // Buying one pot with 10 cash takes it from level 1 to 2. The server log must
                // record those levels, and a frame later the count text shows 2.
                TestScene.BusinessView(BusinessType.GROW_POT).Buy();

                Assert.True(WaitFor(() => Logged("BusinessPurchased")));
                Assert.True(Logged("BusinessType=GROW_POT StartingLevel=1 EndingLevel=2"));
                TestScene.Frames(1);
                Assert.Equal("2", TestScene.Text("Business GROW_POT/BusinessCountPanel/CountText").text);
            }
            finally
            {
                Shut(server);
            }
        }

        [Fact]
        public void NetworkTestComponentPathSendsAbTestGroups()
        {
            Server server = new Server(log);
            NetworkProvider provider = new NetworkProvider();
            NetworkProviderTest component = null;
            ManualResetEventSlim opened = new ManualResetEventSlim();
            ManualResetEventSlim reopened = new ManualResetEventSlim();
            bool failed = false;
            try
            {
                provider.SetAddress("127.0.0.1:" + server.Start(0));
                // opened is set when the connection is up, and failures are ignored here.
                // ABTestGroups is sent at once, without waiting for the connection.
                provider.ConnectToServer(opened.Set, () => { });
                provider.SendMessage(new ABTestGroups());

                Assert.True(WaitFor(() => opened.IsSet && Logged("ABTestGroups")));
                // A new connect closes the old connection, which is no failure of the new one.
                provider.ConnectToServer(reopened.Set, () => failed = true);
                Assert.True(WaitFor(() => reopened.IsSet));
                Assert.False(failed);

                // The component is expected to create its own provider within one frame; finally
                // stops it along with the explicit provider and the server.
                component = new GameObject("Network Test").AddComponent<NetworkProviderTest>();
                TestScene.Frames(1);
                Assert.NotNull(component.networkProvider);
            }
            finally
            {
                provider.Stop();
                component?.networkProvider?.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void SetAddressTakesHostAndPortOrTheDefaultPort()
        {
            NetworkProvider provider = new NetworkProvider();
            // A host:port string is split into host and port; a bare host gets port 10010. "::1"
            // is refused with false and leaves the previous address in place, and a non-numeric
            // port throws FormatException.
            Assert.True(provider.SetAddress("example.test:1234"));
            Assert.Equal(("example.test", 1234), Address(provider));
            Assert.True(provider.SetAddress("other.test"));
            Assert.Equal(("other.test", 10010), Address(provider));
            Assert.False(provider.SetAddress("::1"));
            Assert.Equal(("other.test", 10010), Address(provider));
            Assert.Throws<FormatException>(() => provider.SetAddress("host:port"));
        }

        [Fact]
        public void BootDataFromTheServerSetsDiamondsAndUpgradesAndKeepsTheTutorial()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint so
            // the test can act as the server itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient client = null;
            try
            {
                TestScene.CreateSystem("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                // Local tutorial progress is set before the boot data arrives, so the test can
                // show that the server's Done step does not replace it.
                TestScene.User.MainTutorialStep = MainTutorialStep.OPEN_BUSSINESS_1;
                TestScene.User.CompleteTutorialStep(AuxillaryTutorialStep.OPEN_UPGRADES);
                TestScene.Frames(1);
                client = Accept(listener);
                BootData boot = new BootData { Diamonds = 77 };
                boot.UserData.Info.BasicInfo.Name = "From Server";
                boot.UserData.Extra.MainTutorialStep = MainTutorialStep.Done;
                boot.BusinessEmpireBootData[EmpireType.STARTER] = new BusinessEmpireBootData();
                boot.BusinessEmpireBootData[EmpireType.STARTER].DiamondUpgradesBought[2] = 1;

                // The boot frame is written with GruntFrame and an XORConnectionWrapper, the same
                // framing the refusal test uses to read the client's request.
                GruntFrame.Write(client.GetStream(), boot, new XORConnectionWrapper());

                // Diamonds reaching 77 marks the boot data as applied. The name and diamond
                // upgrade come from the same message, while both tutorial values keep their local
                // settings.
                Assert.True(WaitFor(() => TestScene.User.Diamonds == 77));
                Assert.Equal("From Server", TestScene.User.Name);
                Assert.Equal(1, TestScene.Empire.GetDiamondUpgradeCount(2));
                Assert.Equal(MainTutorialStep.OPEN_BUSSINESS_1, TestScene.User.MainTutorialStep);
                Assert.True(TestScene.User.HasCompletedTutorialStep(AuxillaryTutorialStep.OPEN_UPGRADES));
            }
            finally
            {
                // The accepted socket, the client's connection and the listener are each closed
                // even when an assert fails.
                client?.Close();
                Shut(null);
                listener.Stop();
            }
        }

        [Fact]
        public void SaveDataRoundTripsAndPutsAFreeBakeryBackWhenNoneIsOwned()
        {
            TestScene.CreateSystem();
            GameState state = GameStateUpdater.Instance;
            state.User.Name = "Pat";
            state.User.MainTutorialStep = MainTutorialStep.MANAGER_4;
            state.StarterEmpire.Cash = 99;
            state.StarterEmpire.getBusiness(BusinessType.ROLL_JOINTS).BoughtCount = 3;

            GameState loaded = new GameState();
            // getSaveData followed by loadSaveState into a fresh GameState is the round trip. All
            // 10 businesses come back, and the bakery gets one free unit because none was owned.
            ClientNetworkStateConverter.loadSaveState(loaded, ClientNetworkStateConverter.getSaveData(state));

            Assert.Equal("Pat", loaded.User.Name);
            Assert.Equal(MainTutorialStep.MANAGER_4, loaded.User.MainTutorialStep);
            Assert.Equal(99, loaded.StarterEmpire.Cash);
            Assert.Equal(10, loaded.StarterEmpire.Businesses.Count);
            Assert.Equal(3, loaded.StarterEmpire.GetBusinessLevel(BusinessType.ROLL_JOINTS));
            Assert.Equal(1, loaded.StarterEmpire.getBusiness(BusinessType.BAKERY).FreeCount);

            Business bakery = loaded.StarterEmpire.getBusiness(BusinessType.BAKERY);
            // Once the bakery is owned through purchases, the next round trip leaves FreeCount at
            // 0 and keeps the 2 bought.
            bakery.FreeCount = 0;
            bakery.BoughtCount = 2;
            GameState again = new GameState();
            ClientNetworkStateConverter.loadSaveState(again, ClientNetworkStateConverter.getSaveData(loaded));
            Assert.Equal(0, again.StarterEmpire.getBusiness(BusinessType.BAKERY).FreeCount);
            Assert.Equal(2, again.StarterEmpire.GetBusinessLevel(BusinessType.BAKERY));

            // A summer login in a zone with summer time goes out as the milliseconds of its instant.
            string zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // Setting TZ and clearing TimeZoneInfo's cache makes the local zone be read again.
                // Local noon in summer time there is 10:00 UTC, and the save must carry that
                // instant as Unix milliseconds.
                Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
                TimeZoneInfo.ClearCachedData();
                state.User.info.LastLoginTime = new DateTime(2026, 7, 1, 12, 0, 0, DateTimeKind.Local);
                long sent = ClientNetworkStateConverter.getSaveData(state).UserInfo.Info.BasicInfo.UserLastActive;
                Assert.Equal(new DateTimeOffset(2026, 7, 1, 10, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), sent);
            }
            finally
            {
                // The earlier TZ value is restored (a null value removes the variable) and the
                // cache is cleared again, so later tests see the usual local zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void DiamondUpgradeIsAppliedWhenTheServerAnswers()
        {
            Server server = new Server(log);
            try
            {
                TestScene.CreateMainScene("127.0.0.1:" + server.Start(0));
                Assert.True(WaitFor(Connected));
                TestScene.User.Diamonds = 150;

                // Upgrade 1 costs 100 of the 150 diamonds. Once the server answers, 50 remain, the
                // multiplier is 2 and both texts show it.
                DiamondRowButton(1).onClick.Invoke();

                Assert.True(WaitFor(() => TestScene.User.Diamonds == 50));
                Assert.True(Logged("BuyDiamondUpgrade "));
                Assert.Equal(2, TestScene.Empire.TotalDiamondMultiplier);
                Assert.Equal("All Profits x2", TestScene.Text("Buy Diamond Upgrade Popup/BuyDiamondUpgradeAmount").text);
                Assert.Equal("X2", TestScene.Text("Diamond Multiplier Text").text);
            }
            finally
            {
                Shut(server);
            }
        }

        [Fact]
        public void RefusedDiamondUpgradeShowsNotEnoughDiamonds()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient client = null;
            try
            {
                TestScene.CreateMainScene("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                client = Accept(listener);
                Assert.True(WaitFor(Connected));
                TestScene.User.Diamonds = 150;

                // The listener plays the server here: it reads the client's BuyDiamondUpgrade and
                // answers Success false, echoing its empire type and upgrade id.
                DiamondRowButton(1).onClick.Invoke();
                XORConnectionWrapper wrapper = new XORConnectionWrapper();
                BuyDiamondUpgrade buy = (BuyDiamondUpgrade)GruntFrame.Read(client.GetStream(), MessageFactory.Instance, wrapper);
                GruntFrame.Write(client.GetStream(), new BuyDiamondUpgradeResponse { Success = false, EmpireType = buy.EmpireType, UpgradeId = buy.UpgradeId }, wrapper);

                Assert.True(WaitFor(() => GameObject.Find("Not Enough Diamonds Popup") != null));
                // A refusal leaves the 150 diamonds and the multiplier of 1 unchanged.
                Assert.Equal(150, TestScene.User.Diamonds);
                Assert.Equal(1, TestScene.Empire.TotalDiamondMultiplier);
            }
            finally
            {
                client?.Close();
                Shut(null);
                listener.Stop();
            }
        }

        private static Button DiamondRowButton(int id)
        {
            // One frame runs after opening the shop, before the row's buy button is looked up by
            // its path.
            UnityEngine.Object.FindObjectOfType<BusinessPanelView>().OnShopButtonClicked();
            TestScene.Frames(1);
            return GameObject.Find("Upgrades Screen/MainContent/DiamondsRowContent/Viewport/Content/" + id + "/BuyButton").GetComponent<Button>();
        }

        /// <summary>
        /// Runs frames, with short sleeps, until the condition holds or five seconds pass.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            // The condition is checked before the deadline, so one that already holds returns at
            // once without a frame. On timeout false reaches the caller's Assert.True, so the test
            // fails instead of hanging.
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(10);
                PlayerLoop.Frame();
            }
            return true;
        }

        private bool Logged(string text)
        {
            // The check locks the writer itself, the object also handed to the Server.
            lock (log)
            {
                return log.ToString().Contains(text);
            }
        }

        private static NetworkProvider ConnectionProvider()
        {
            // Reads the private static networkProvider field of NetworkConnection; the result is
            // null while that field is unset.
            return (NetworkProvider)typeof(NetworkConnection).GetField("networkProvider", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static bool Connected()
        {
            return ConnectionProvider() != null && ConnectionProvider().IsConnected();
        }

        private static void Shut(Server server)
        {
            // Either part may be absent: listener-based tests pass null for the server, and the
            // provider field may be unset.
            ConnectionProvider()?.Stop();
            server?.Stop();
        }

        private static TcpClient Accept(TcpListener listener)
        {
            // Poll waits up to 5000000 microseconds, five seconds, for a pending connection. The
            // 5000 ms receive timeout stops a later read from blocking for ever.
            Assert.True(listener.Server.Poll(5000000, SelectMode.SelectRead));
            TcpClient client = listener.AcceptTcpClient();
            client.ReceiveTimeout = 5000;
            return client;
        }

        private static (string, int) Address(NetworkProvider provider)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reads the private host and port fields so the test can see what SetAddress stored.
            return ((string)typeof(NetworkProvider).GetField("host", flags).GetValue(provider), (int)typeof(NetworkProvider).GetField("port", flags).GetValue(provider));
        }
    }
}
