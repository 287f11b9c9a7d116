/*
 * Drives the game through Play against a GameServer.Server on a loopback port, and checks what
 * reaches or comes from the server: registration, login, scheduled and on-quit saves, name
 * changes, gift codes, the shop, store purchases and the leaderboard. xUnit builds a new instance
 * for each test, so the constructor starts a fresh server and Dispose stops it, and no player
 * records carry over between tests. Some tests stop the server early, and one restarts it on the
 * port read back from _url. Me reads the server's record for this device, so tests wait with Until
 * for registration before using it. Captured swaps Console.Out to read what the game logs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BazaarPlugin;
using Myket;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The jobs that talk to the game's server, against its stand-in on a free
    /// loopback port.</summary>
    public sealed class ServerJobsTests : IDisposable
    {
        private readonly GameServer.Server _server = new GameServer.Server();
        private readonly string _url;

        public ServerJobsTests()
        {
            _url = Started(_server);
        }

        /// <summary>
        /// Binds port 0 so the OS picks a free port, reads the chosen number back and releases it,
        /// so a server can bind it next.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Returns the base URL the game is pointed at; the port can be recovered from it with new
        /// Uri(_url).Port.
        /// </summary>
        private static string Started(GameServer.Server server)
        {
            var port = FreePort();
            server.Start(port);
            return $"http://127.0.0.1:{port}/api/info/";
        }

        public void Dispose() => _server.Stop();

        /// <summary>
        /// Keyed by the same device id the game sends, so it only resolves once the game has
        /// registered this device.
        /// </summary>
        private GameServer.Player Me => _server.Players[SystemInfo.deviceUniqueIdentifier];

        /// <summary>
        /// A null folder means a fresh save past the tutorial; the market picks whose purchase flow
        /// the game runs, CafeBazaar unless a test asks otherwise.
        /// </summary>
        private Play Start(string folder = null, PurchaseManager.PurchaseMarket market = PurchaseManager.PurchaseMarket.CafeBazaar) =>
            Play.Start(folder ?? Play.PastTutorial(), _url, market);

        /// <summary>
        /// The finally puts the old writer back even when run throws, so later output is not
        /// swallowed by this StringWriter.
        /// </summary>
        private static string Captured(Action run)
        {
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        [Fact]
        public void ANewPlayerIsRegisteredAndALaterStartTakesTheServersGameWhenItIsAheadAndAnswersInTime()
        {
            // The first start registers the player. The second start on the same folder uploads
            // the saved 70 coins and 30 gems, and Score on the server mirrors the local stage of
            // 4.
            var play = Start(Play.PastTutorial(coins: 70, gems: 30));
            Assert.True(play.Until(() => _server.Players.Count == 1, 5));
            Assert.StartsWith("Guest User", Me.Name);

            play = Start(play.Folder);
            Assert.True(play.Until(() => Me.Coin == 70, 5));
            Assert.Equal((30, 4), (Me.Gem, Me.Score));

            // With the server ahead (Score 9 against the local 4), the start replaces local coins,
            // stage and units; Type 1, Level 3 on tile 6 shows as Shield 3, read right after Start
            // with no Until.
            Me.Score = 9;
            Me.Coin = 999;
            Me.UnitInfos = Newtonsoft.Json.Linq.JArray.Parse("[{\"Type\":1,\"Level\":3,\"TileIndex\":6}]");
            play = Start(play.Folder);
            Assert.Equal((999, 9, "Shield 3"), (DataManager.Instance.Coin, DataManager.Instance.Stage, play.Unit(6)));

            // With the server behind (2 against the local 9), the start pushes the local stage up
            // instead.
            Me.Score = 2;
            play = Start(play.Folder);
            Assert.True(play.Until(() => Me.Score == 9, 5));

            // A login that answers only after the 10 s wait has started the game changes nothing.
            var late = new HttpListener();
            // A second listener on another free port sleeps 3000 ms before answering Login, and
            // answers every other path at once with an empty body.
            late.Prefixes.Add($"http://127.0.0.1:{FreePort()}/");
            late.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = late.GetContext();
                        var login = context.Request.Url.AbsolutePath.EndsWith("/Login");
                        if (login) Thread.Sleep(3000);
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(login ? "{\"Coin\":5,\"Score\":20,\"UnitInfos\":[],\"UserItems\":[]}" : ""));
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException)
                {
                    // Close ends GetContext.
                }
            }) { IsBackground = true }.Start();
            // At a time scale of 10 the game's 10 s wait takes about 1 s, well before the 3 s
            // reply. The scale goes back to 1, and Wait(4) gives the late reply time to arrive, so
            // its 5 coins and score 20 can be shown to have no effect.
            play = Play.Start(play.Folder, late.Prefixes.Single() + "api/info/", timeScale: 10);
            Time.timeScale = 1;
            play.Wait(4);
            late.Close();
            Assert.Equal((999, 9), (DataManager.Instance.Coin, DataManager.Instance.Stage));
        }

        [Fact]
        public void APlayerRegisteredByOneServerRunIsLoggedInByTheNext()
        {
            // A unique file holds the players; the second server reads what the first wrote there.
            var file = Play.NewFolder() + ".json";
            var first = new GameServer.Server(null, file);
            var play = Play.Start(Play.PastTutorial(), Started(first));
            Assert.True(play.Until(() => first.Players.Count == 1, 5));
            first.Stop();

            var next = new GameServer.Server(null, file);
            var url = Started(next);
            try
            {
                // Single on the second server, with the names equal, shows the restart loaded the
                // one player and did not register another.
                Assert.Contains("updating server", Captured(() => Play.Start(play.Folder, url)));
                Assert.Equal(first.Players.Values.Single().Name, next.Players.Values.Single().Name);
            }
            finally
            {
                next.Stop();
            }
        }

        [Fact]
        public void ChangesReachTheServerOnTheScheduleAndOnQuit()
        {
            var play = Start(Play.PastTutorial(coins: 100));
            Assert.True(play.Until(() => _server.Players.Count == 1, 5));
            play = Start(play.Folder);
            Assert.True(play.Until(() => Me.Coin == 100, 5));
            // A level-1 archer costs 10 of the 100 coins; at a time scale of 10 the scheduled save
            // should bring 90 coins and one unit within the 100 s limit.
            play.Do("tap Buy");
            Time.timeScale = 10;
            Assert.True(play.Until(() => Me.Coin == 90 && Me.UnitInfos.Count == 1, 100));
            Time.timeScale = 1;

            // Set directly and followed by Quit, so the on-quit save is what brings 77 gems up.
            DataManager.Instance.Gem = 77;
            play.Quit();
            Assert.True(play.Until(() => Me.Gem == 77, 3));
        }

        [Fact]
        public void TheNewNameReachesTheServer()
        {
            var play = Start();
            Assert.True(play.Until(() => _server.Players.Count == 1, 5));
            play.Do("tap OpenSettings", "tap OpenNamePanel", "type NamePanel Gimli", "tap EditNameDone", "tap DeactiveSettings");
            Assert.True(play.Until(() => Me.Name == "Gimli", 3));
        }

        [Fact]
        public void AGiftCodePaysOnceAWrongOneIsRefusedAndAnUnreachableServerIsAnError()
        {
            // WELCOME100 pays 100 coins once; the same code again shows UsedCode, and an unknown
            // one shows WrongCode.
            var play = Start(Play.PastTutorial(coins: 0));
            play.Do("tap OpenShopAndScrollToGem", "type GiftCodeInput WELCOME100", "tap Submit");
            Assert.True(play.Until(() => DataManager.Instance.Coin == 100, 5));
            play.Do("type GiftCodeInput WELCOME100", "tap Submit");
            Assert.True(play.Until(() => play.Count("UsedCode") == 1, 3));
            play.Do("type GiftCodeInput NOPE", "tap Submit");
            Assert.True(play.Until(() => play.Count("WrongCode") == 1, 3));

            // With the server stopped, the submit gets an ErrorOccured message, and the coins stay
            // at 100.
            _server.Stop();
            play.Do("type GiftCodeInput GEMS5", "tap Submit");
            Assert.True(play.Until(() => play.Count("ErrorOccured") == 1, 3));
            Assert.Equal(100, DataManager.Instance.Coin);
        }

        [Fact]
        public void TheShopListsTheServersPackagesAndOnlyAPaidPurchaseTheServerAcceptsGivesGems()
        {
            var play = Start(Play.PastTutorial(gems: 0));
            play.Do("tap OpenShopAndScrollToGem");
            Assert.True(play.Until(() => play.Count("ShopPackage") == 6, 3));
            var shown = play.Show();
            Assert.Contains("package 250 99,000 تومان\n  package 530 199,000 تومان 149,000 تومان\n  package 1500", shown);

            play.Do("tap Purchase 1", "wait 0.5");
            Assert.Equal((1, 0), (play.Count("purchaseFailedText"), DataManager.Instance.Gem));

            // PayNextPurchase makes the store report the next purchase paid with that token, so
            // package 1 gives 250 gems. The second token-1 must be refused: the test keeps the
            // last error object and waits for a new purchaseFailedText clone, while gems stay at
            // 250.
            BazaarBridge.Instance.PayNextPurchase("token-1");
            play.Do("tap Purchase 1");
            Assert.True(play.Until(() => DataManager.Instance.Gem == 250, 3));
            var failed = GameManager.Instance.lastErrorMessage;
            BazaarBridge.Instance.PayNextPurchase("token-1");
            play.Do("tap Purchase 1");
            Assert.True(play.Until(() => GameManager.Instance.lastErrorMessage != failed, 3));
            Assert.Equal(("purchaseFailedText(Clone)", 250), (GameManager.Instance.lastErrorMessage.name, DataManager.Instance.Gem));
        }

        [Fact]
        public void WithoutTheServerTheShopShowsAnErrorAndLoadsWhenOpenedLater()
        {
            _server.Stop();
            var play = Start();
            play.Do("tap OpenShopAndScrollToGem");
            Assert.True(play.Until(() => play.Count("ErrorOccured") == 1, 3));
            Assert.Equal(0, play.Count("ShopPackage"));

            // Restarting on the same port lets the running game reach it; reopening the shop loads
            // the six packages.
            _server.Start(new Uri(_url).Port);
            play.Do("tap DeactiveShop", "tap OpenShopAndScrollToGem");
            Assert.True(play.Until(() => play.Count("ShopPackage") == 6, 3));
        }

        [Fact]
        public void TheLeaderboardFillsFromTheServerWithThePlayersOwnCardMarked()
        {
            // This is the only registered player, so it is rank 1, shown once in the top ranks and
            // once near me, and marked as the player's own.
            var play = Start();
            Assert.True(play.Until(() => _server.Players.Count == 1, 5));
            play.Do("tap OpenLeaderBoard");
            Assert.True(play.Until(() => play.Count("leaderBoardNearMeRanksCard") == 1, 3));
            Assert.Contains("#1 Guest User", play.Show());
            Assert.Contains("(you)", play.Show());
            Assert.Equal(1, play.Count("leaderboardTopRanksCard"));
            Assert.Equal(1, play.Count("leaderBoardNearMeRanksCard"));
        }

        [Fact]
        public void TheMyketStoreLoadsTheShopAnswersUnpaidRecoversAndPurchaseFinishedGrantsGems()
        {
            // Do returns the play, so Until chains inside the capture, and the log shows the Myket
            // billing set-up when the shop opens.
            var play = Start(Play.PastTutorial(gems: 0), PurchaseManager.PurchaseMarket.Myket);
            var log = Captured(() => play.Do("tap OpenShopAndScrollToGem").Until(() => play.Count("ShopPackage") == 6, 3));
            Assert.Contains("[Myket] SetUpBillingService", log);

            play.Do("tap Purchase 1", "wait 0.5");
            Assert.Equal((1, 0), (play.Count("purchaseFailedText"), DataManager.Instance.Gem));
            // Recovery asks the store to update purchases, which shows in the log.
            Assert.Contains("[Myket] UpdatePurchases", Captured(() => play.Do("tap Recovery")));

            // Called directly, as the store would call it: DW_GemPack1 grants 60 gems, and the
            // same token again after half a second grants none.
            PurchaseManager.Instance.PurchaseFinished(new Purchase { productId = "DW_GemPack1", purchaseToken = "myket-1" });
            Assert.True(play.Until(() => DataManager.Instance.Gem == 60, 3));
            PurchaseManager.Instance.PurchaseFinished(new Purchase { productId = "DW_GemPack1", purchaseToken = "myket-1" });
            play.Wait(0.5f);
            Assert.Equal(60, DataManager.Instance.Gem);
        }
    }
}
