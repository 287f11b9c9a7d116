/*
 * Plays the game from a fresh or prepared save folder through taps, holds, keys, slides and waits
 * given to Play.Do, then checks the saved data, board and UI that the start screen's features
 * leave. Play.Start with no folder is a new player who meets the tutorial, while Play.PastTutorial
 * builds a save past it with chosen coins, gems or units. Many tests start again on play.Folder to
 * prove a change was saved. An "SPU" entry stored before Start picks the power-up the ad gives,
 * and raised time scales are put back to 1 afterwards.
 */
using System;
using System.Linq;
using Tutorial;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The jobs the start opens, each run as a player would from ./play.</summary>
    public class StartJobsTests
    {
        /// <summary>
        /// The tutorial's first dialogue line, compared exactly.
        /// </summary>
        private const string Greeting = "سلام، من کوتول خان فرمانرواي شهر آترو هستم.";

        [Fact]
        public void ANewPlayerMeetsTheTutorialAndASecondStartResumesTheSavedGame()
        {
            var play = Play.Start();
            // A new player starts with 50 coins, 120 gems and stage 1, and is greeted at once.
            Assert.Contains("Coins 50  Gems 120  Stage 1", play.Show());
            Assert.Equal(Greeting, play.Dialogue);

            // The waits let each dialogue step finish before its button is tapped; buying the
            // first archer brings the tutorial to stage 6.
            play.Wait(3).Do("tap ProceedButton", "wait 3", "tap ProceedButton", "wait 2", "tap Buy", "wait 1.5");
            Assert.Equal(6, DataManager.Instance.TutorialStage);

            // On resuming, the archer bought for 10 of the 50 coins is back on tile 2 with 40
            // left, and after a second the next line replaces the greeting.
            play = Play.Start(play.Folder);
            Assert.Equal((40, 1, "Archer 1"), (DataManager.Instance.Coin, DataManager.Instance.Stage, play.Unit(2)));
            play.Wait(1);
            Assert.StartsWith("امیدوارم این کوتوله", play.Dialogue);
        }

        [Fact]
        public void TheTutorialsFirstStepsTeachOneThingAtATime()
        {
            var play = Play.Start();
            // Tapped before the greeting's 3 s have passed, none of these has an effect: no unit
            // is bought, no battle starts, settings stay shut and the dialogue stays put.
            play.Do("tap Buy", "tap StartStage", "tap OpenSettings", "key Escape", "tap ProceedButton");
            Assert.Empty(GameManager.Instance.Players);
            Assert.Equal(GameManager.GameStatus.InEditMode, GameManager.Instance.gameState);
            Assert.False(InGameGuiManager.Instance.SettingsPanel.activeSelf);
            Assert.Equal(Greeting, play.Dialogue);

            // The extra Buy is ignored, so Single shows the tutorial allows one unit here; only
            // then does StartStage begin a battle.
            play.Wait(3).Do("tap ProceedButton", "wait 3", "tap ProceedButton", "wait 2", "tap Buy", "tap Buy", "wait 1.5");
            Assert.Equal("Archer 1", play.Unit(2));
            Assert.Single(GameManager.Instance.Players);

            play.Do("tap StartStage");
            Assert.Equal(GameManager.GameStatus.InBattleMode, GameManager.Instance.gameState);
        }

        [Fact]
        public void PastTheTutorialCardsHireFillSwitchAndUnlockAndTilesAreBought()
        {
            var play = Play.Start(Play.PastTutorial(coins: 45, gems: 60));
            Assert.False(TutorialManager.Instance.TutorialActive);

            // 45 - 10 leaves 35, and the first free tile is 0.
            play.Do("tap Buy");
            Assert.Equal((35, "Archer 1"), (DataManager.Instance.Coin, play.Unit(0)));
            // Card 3 cannot be opened before card 2, so only a message shows.
            play.Do("tap Buy 3");
            Assert.Equal(1, play.Count("buyPreviousCardsText"));
            // Unlocking card 2 costs 50 gems, leaving 10 of the 60.
            play.Do("tap Buy 2", "tap PurchasePanelDone", "wait 1.2");
            Assert.False(BuyButtonsManager.Instance.Buttons[1].Locked);
            Assert.Equal(10, DataManager.Instance.Gem);

            // Holding card 2 keeps buying, but 35 coins pays for none, so a no-money message shows
            // and the board keeps one unit.
            play.Do("hold Buy 2 2.2");
            Assert.Equal(1, play.Count("noMoneyText"));
            Assert.Single(GameManager.Instance.Players);

            // With 500 coins the hold fills the nine free tiles at 40 each, ending with Archer 2
            // on tile 9: 500 - 360 leaves 140, and the full board then refuses another buy.
            DataManager.Instance.Coin = 500;
            play.Do("hold Buy 2 2.2");
            Assert.Equal((10, "Archer 2"), (GameManager.Instance.Players.Count, play.Unit(9)));
            Assert.Equal(500 - 9 * 40, DataManager.Instance.Coin);
            play.Do("tap Buy");
            Assert.Equal(1, play.Count("noSpaceText"));

            // After the switch, card 2 is locked for shields even though it was opened for
            // archers.
            play.Do("tap Switch", "wait 1.5");
            Assert.Equal(BuyButtonsSwitchManager.SwitchStates.Shields, BuyButtonsSwitchManager.Instance.CurrentState);
            Assert.True(BuyButtonsManager.Instance.Buttons[1].Locked);

            // Tile 10 takes the last 10 gems and then holds the next unit bought, a level-1
            // shield. Tile 11, with no gems left, stays locked and offers the shop instead.
            play.Do("tap Tile10", "tap PurchasePanelDone", "wait 0.5");
            Assert.Equal(0, DataManager.Instance.Gem);
            Assert.False(GameManager.Instance.Tiles[10].GetComponent<TileManager>().IsLock());
            play.Do("tap Buy");
            Assert.Equal("Shield 1", play.Unit(10));

            play.Do("tap Tile11", "tap PurchasePanelDone");
            Assert.True(InGameGuiManager.Instance.ConfirmGoToShopPanel.activeSelf);
            Assert.True(GameManager.Instance.Tiles[11].GetComponent<TileManager>().IsLock());
        }

        [Fact]
        public void ABattleWithoutUnitsIsLostAndARunningStageCanBeForfeited()
        {
            // The only archer is killed before the stage, so the enemies meet no defence; their x
            // shrinking over half a second shows them walking left.
            var play = Play.Start(Play.PastTutorial(units: "[{\"Type\":0,\"Level\":1,\"TileIndex\":7}]"));
            GameManager.Instance.Players[0].GetComponent<UnitBase>().Hit(1000);
            play.Do("tap StartStage", "wait 1");
            Assert.NotEmpty(GameManager.Instance.Enemies);
            var x = GameManager.Instance.Enemies[0].transform.position.x;
            play.Wait(0.5f);
            Assert.True(GameManager.Instance.Enemies[0].transform.position.x < x);

            // At a time scale of 5 the lost battle ends within the 40 s limit; the stage stays at
            // 4, and the dead archer stands again on tile 7.
            Time.timeScale = 5;
            Assert.True(play.Until(() => GameManager.Instance.gameState == GameManager.GameStatus.InEditMode, 40));
            Time.timeScale = 1;
            Assert.Equal(1, play.Count("stageFailedText"));
            Assert.Equal((4, "Archer 1"), (DataManager.Instance.Stage, play.Unit(7)));
            Assert.False(GameManager.Instance.Players[0].GetComponent<UnitBase>().Dead);

            // Forfeiting returns to edit mode at once, clears the enemies and keeps the unit.
            play.Do("tap StartStage", "wait 1", "tap ForfeitStage");
            Assert.Equal(GameManager.GameStatus.InEditMode, GameManager.Instance.gameState);
            Assert.Empty(GameManager.Instance.Enemies);
            Assert.Equal("Archer 1", play.Unit(7));
        }

        [Fact]
        public void SettingsStopTimeEditTheNameSetTheMusicAndMuteTheSounds()
        {
            var play = Play.Start(Play.PastTutorial());
            play.Do("tap OpenSettings");
            // Opening settings pauses the game with a time scale of 0.
            Assert.Equal(0, Time.timeScale);
            Assert.Equal("Guest", play.Text("NameInSettings"));

            play.Do("tap OpenNamePanel", "type NamePanel Dwarf King", "tap EditNameDone");
            Assert.Equal("Dwarf King", play.Text("NameInSettings"));
            play.Do("slide MusicSlider 0.25");
            // The slider value goes straight to the background music's volume.
            Assert.Equal(0.25f, GameObject.Find("BGMusic").GetComponent<AudioSource>().volume);
            play.Do("tap SwitchSfx");
            Assert.True(SFXManager.Instance.Mute);
            play.Do("tap SwitchSfx");
            Assert.False(SFXManager.Instance.Mute);
            play.Do("tap OpenCredits");
            Assert.True(InGameGuiManager.Instance.CreditsPanel.activeSelf);
            // Console.Out is swapped here to read what the link button logs.
            var log = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            play.Do("tap DeactiveCredits", "tap Telegram", "tap DeactiveSettings");
            Console.SetOut(console);
            Assert.Contains("OpenURL: https://t.me/FenneraStudio", log.ToString());
            Assert.Equal(1, Time.timeScale);

            // The name and the music value survive a restart.
            play = Play.Start(play.Folder);
            Assert.Equal(("Dwarf King", 0.25f), (DataManager.Instance.UserName, DataManager.Instance.MusicValue));
        }

        [Fact]
        public void TheMusicSwitchTurnsTheMusicOffAndOnAndTheOffIsKept()
        {
            var play = Play.Start(Play.PastTutorial());
            var slider = InGameGuiManager.Instance.MusicSlider.GetComponent<Slider>();
            play.Do("tap OpenSettings", "tap SwitchMusic");
            // Off is 0.0001, not 0, for both the slider and the volume. It holds after a restart,
            // and switching on sets 1 in both the slider and the saved value.
            Assert.Equal((0.0001f, 0.0001f), (slider.value, GameObject.Find("BGMusic").GetComponent<AudioSource>().volume));

            play = Play.Start(play.Folder);
            slider = InGameGuiManager.Instance.MusicSlider.GetComponent<Slider>();
            Assert.Equal((0.0001f, 0.0001f), (slider.value, GameObject.Find("BGMusic").GetComponent<AudioSource>().volume));
            play.Do("tap OpenSettings", "tap SwitchMusic");
            Assert.Equal((1f, 1f), (slider.value, DataManager.Instance.MusicValue));
        }

        [Fact]
        public void TheEffectsSwitchMutesTheMixerAtOnceAndTurnsItOnAgain()
        {
            var play = Play.Start(Play.PastTutorial());
            // The mixer sits in a private field, so it is read by reflection; SFXVol is -80 when
            // muted and 0 when on, compared to three decimals.
            var mixer = (UnityEngine.Audio.AudioMixer)typeof(SFXManager).GetField("audioMixer",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(SFXManager.Instance);
            play.Do("tap OpenSettings", "tap SwitchSfx");
            Assert.True(mixer.GetFloat("SFXVol", out var muted));
            Assert.Equal(-80f, muted, 3);
            play.Do("tap SwitchSfx");
            Assert.True(mixer.GetFloat("SFXVol", out var on));
            Assert.Equal(0f, on, 3);
        }

        [Fact]
        public void TheBackKeyClosesThePanelThenAsksToExit()
        {
            var play = Play.Start(Play.PastTutorial());
            // Escape first closes the open panel, then opens the exit confirmation, and a third
            // press leaves that open; only ExitApp ends the session.
            play.Do("tap OpenMissionsPanel", "key Escape");
            Assert.False(InGameGuiManager.Instance.MissionsPanel.activeSelf);
            play.Do("key Escape");
            Assert.True(InGameGuiManager.Instance.ExitConfirmPanel.activeSelf);
            play.Do("key Escape");
            Assert.True(InGameGuiManager.Instance.ExitConfirmPanel.activeSelf);
            play.Do("tap ExitApp");
            Assert.True(play.Session.Ended);
        }

        [Fact]
        public void TenGemsBuy2000CoinsThatArriveAsDrops()
        {
            // 2000 coins cost 10 of the 15 gems and arrive as drops, so after 0.3 s the total is
            // still short and reaches 2000 within 5 s. With 5 gems left, the next buy is refused.
            var play = Play.Start(Play.PastTutorial(coins: 0, gems: 15));
            play.Do("tap OpenShopAndScrollToCoin", "tap BuyCoin1", "wait 0.3");
            Assert.Equal(5, DataManager.Instance.Gem);
            Assert.InRange(DataManager.Instance.Coin, 0, 1999);
            Assert.True(play.Until(() => DataManager.Instance.Coin == 2000, 5));

            play.Do("tap BuyCoin1");
            Assert.Equal(1, play.Count("noGemText"));
            Assert.Equal(5, DataManager.Instance.Gem);
        }

        [Fact]
        public void AWatchedAdGivesItsPowerUpForTwoMinutesThenTheButtonWaitsThreeMore()
        {
            var folder = Play.PastTutorial();
            // Stored before Start so that the ad gives power-up 3, a timed half price.
            PlayerPrefs.SetInt("SPU", 3);
            var play = Play.Start(folder);
            Assert.Equal("نصف قیمت", AdButtonManager.Instance.AdStatus.text);

            play.Do("tap ShowAd", "wait 0.5");
            Assert.True(PowerUpManager.Instance.IsActive);
            // While it runs the card costs 5 instead of 10, so 500 coins become 495, and the ad
            // counts for the Watch1Ad mission.
            Assert.Equal("5", play.Text("Price"));
            play.Do("tap Buy");
            Assert.Equal(495, DataManager.Instance.Coin);
            Assert.Equal(1, MissionManager.Instance.Missions.Find(m => m.MissionType == MissionManager.MissionType.Watch1Ad).Count);

            // At a time scale of 25 the two-minute power-up ends within the 125 s limit and the
            // price is back to 10. The button then counts down the three-minute wait as 2:MM, and
            // it is available again within 185 s.
            Time.timeScale = 25;
            Assert.True(play.Until(() => !PowerUpManager.Instance.IsActive, 125));
            Assert.Equal(AdManager.Status.UnAvailable, AdManager.Instance.Stat);
            Assert.Equal("10", play.Text("Price"));
            play.Wait(0.5f);
            Assert.Matches("^2:[0-5][0-9]$", AdButtonManager.Instance.AdTimer.text);
            Assert.True(play.Until(() => AdManager.Instance.Stat == AdManager.Status.Available, 185));
            Time.timeScale = 1;
        }

        [Fact]
        public void ATapsellAdIgnoresTapsUntilThePowerUpAndTheCooldownAreOver()
        {
            var folder = Play.PastTutorial();
            PlayerPrefs.SetInt("SPU", 3); // a timed power-up: Get3Gem would end at once
            var play = Play.Start(folder);
            // Counts each ad actually played, so ignored taps leave it unchanged.
            var watched = MissionManager.Instance.Missions.Find(m => m.MissionType == MissionManager.MissionType.Watch10Ad);
            UnityEngine.Random.InitState(0); // the first Range(0, 100) is 72: Tapsell plays the ad
            // The second ShowAd comes while the ad's power-up is active and is ignored.
            play.Do("tap ShowAd", "wait 0.5", "tap ShowAd", "wait 0.5");
            Assert.Equal((AdManager.Status.Active, 1), (AdManager.Instance.Stat, watched.Count));

            Time.timeScale = 25;
            // Once the power-up ends, the button is unavailable and a tap still adds nothing; only
            // after the cooldown does a tap play a second ad.
            Assert.True(play.Until(() => AdManager.Instance.Stat == AdManager.Status.UnAvailable, 125));
            play.Do("tap ShowAd");
            Assert.Equal(1, watched.Count);
            Assert.True(play.Until(() => AdManager.Instance.Stat == AdManager.Status.Available, 185));
            Time.timeScale = 1;
            play.Do("tap ShowAd", "wait 0.5");
            Assert.Equal(2, watched.Count);
        }

        [Fact]
        public void Get3GemPaysThreeGems()
        {
            var folder = Play.PastTutorial(gems: 10);
            // Power-up 4 pays three gems at once, so 10 becomes 13.
            PlayerPrefs.SetInt("SPU", 4);
            var play = Play.Start(folder);
            play.Do("tap ShowAd");
            Assert.True(play.Until(() => DataManager.Instance.Gem == 13, 3));
        }

        [Fact]
        public void TheDailyLoginIsClaimedBoughtUnitsCountAndTheNextDayStartsOver()
        {
            var play = Play.Start(Play.PastTutorial(coins: 100));
            // The tick marks an unclaimed reward; claiming the daily login pays 50 coins, from 100
            // to 150, and hides the tick.
            var tick = InGameGuiManager.Instance.MissionsButton.transform.Find("Tick").gameObject;
            Assert.True(tick.activeSelf);
            play.Do("tap OpenMissionsPanel", "tap Claim 1");
            Assert.True(play.Until(() => DataManager.Instance.Coin == 150, 4));
            Assert.False(tick.activeSelf);

            // Missions[1] counts bought units, so two buys make 2.
            play.Do("tap DeactiveMissionsPanel", "tap Buy", "tap Buy");
            Assert.Equal(2, MissionManager.Instance.Missions[1].Count);

            // A restart on the same day keeps the count and the claim. Moving LastLogin back a day
            // makes the next start a new day, which clears both and marks the login mission done
            // again.
            play = Play.Start(play.Folder);
            Assert.Equal((2, true), (MissionManager.Instance.Missions[1].Count, MissionManager.Instance.Missions[0].Claimed));
            DataManager.Instance.LastLogin = DateTime.Now.AddDays(-1);
            play = Play.Start(play.Folder);
            Assert.Equal((0, false), (MissionManager.Instance.Missions[1].Count, MissionManager.Instance.Missions[0].Claimed));
            Assert.True(MissionManager.Instance.Missions[0].Done);
        }

        [Fact]
        public void TheRabbitGivesACoinWhenTappedWhileUp()
        {
            var play = Play.Start(Play.PastTutorial(coins: 0));
            // A tap while the rabbit is down pays nothing. At a time scale of 10 the test waits up
            // to 130 s for it to rise to y 0.6; then one tap pays 1 coin and the next pays none.
            play.Do("tap Rabit");
            Time.timeScale = 10;
            var rabbit = GameObject.Find("Rabit").transform;
            Assert.True(play.Until(() => rabbit.localPosition.y >= 0.6f, 130));
            Time.timeScale = 1;
            play.Do("wait 0.2", "tap Rabit", "wait 0.5");
            Assert.Equal(1, DataManager.Instance.Coin);
            play.Do("tap Rabit", "wait 0.5");
            Assert.Equal(1, DataManager.Instance.Coin);
        }
    }
}
