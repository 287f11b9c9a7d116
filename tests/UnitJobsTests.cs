/*
 * Moves, merges and removes units on the board through Play, runs battles and the whole tutorial,
 * then checks the board, saved data and counters, often after a restart. Units are given as a JSON
 * list of Type, Level and TileIndex, where Type 0 shows as Archer and Type 1 as Shield. Saved
 * reads a stored entry back to check what was kept. Raised time scales shorten battles and are put
 * back to 1.
 */
using System.Linq;
using Tutorial;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The units' jobs: drag to move, merge and delete, and fight.</summary>
    public class UnitJobsTests
    {
        /// <summary>
        /// Level-1 archers on tiles 0 and 1 and a level-1 shield on tile 2: one equal pair and one
        /// unequal pair.
        /// </summary>
        private const string Archers = "[{\"Type\":0,\"Level\":1,\"TileIndex\":0},{\"Type\":0,\"Level\":1,\"TileIndex\":1},{\"Type\":1,\"Level\":1,\"TileIndex\":2}]";

        /// <summary>
        /// Key and value are both stored Base64-encoded, so the key is encoded for the lookup and
        /// the value is decoded.
        /// </summary>
        private static string Saved(string key) => B64EnDe.Base64Decode(PlayerPrefs.GetString(B64EnDe.Base64Encode(key)));

        [Fact]
        public void AUnitDraggedToAFreeTileMovesThereAndAnyOtherDropPutsItBack()
        {
            var play = Play.Start(Play.PastTutorial(units: Archers));
            // A drop on a free tile moves the unit and frees its old tile.
            play.Do("drag Tile0 Tile6", "wait 0.5");
            Assert.Equal(("empty", "Archer 1"), (play.Unit(0), play.Unit(6)));
            Assert.True(GameManager.Instance.Tiles[0].GetComponent<TileManager>().Empty);

            // Tile 12 and RightBound are not free tiles, so the unit goes back to tile 6, at the
            // tile's position plus 2 along Vector3.back.
            play.Do("drag Tile6 Tile12", "wait 1", "drag Tile6 RightBound", "wait 1");
            Assert.Equal("Archer 1", play.Unit(6));
            var unit = GameManager.Instance.Tiles[6].GetComponent<TileManager>().UnitOnIt;
            Assert.Equal(GameManager.Instance.Tiles[6].transform.position + Vector3.back * 2, unit.transform.position);

            play = Play.Start(play.Folder);
            Assert.Equal(("empty", "Archer 1"), (play.Unit(0), play.Unit(6)));
        }

        [Fact]
        public void TwoEqualUnitsMergeIntoOneOfTheNextLevelOthersDoNot()
        {
            var play = Play.Start(Play.PastTutorial(units: Archers));
            // An archer dropped on a shield stays put; two level-1 archers become one level 2 on
            // the target tile, leaving two units and one merge effect.
            play.Do("drag Tile1 Tile2", "wait 0.5");
            Assert.Equal(("Archer 1", "Shield 1"), (play.Unit(1), play.Unit(2)));

            play.Do("drag Tile0 Tile1", "wait 0.5");
            Assert.Equal(("empty", "Archer 2"), (play.Unit(0), play.Unit(1)));
            Assert.Equal(2, GameManager.Instance.Players.Count);
            Assert.Equal(1, play.Count("mergeParticles"));

            // The new unit lands on the freed tile 0, and a level 1 dropped on a level 2 does not
            // merge.
            play.Do("tap Buy", "drag Tile0 Tile1", "wait 0.5");
            Assert.Equal(("Archer 1", "Archer 2"), (play.Unit(0), play.Unit(1)));

            play = Play.Start(play.Folder);
            Assert.Equal(("Archer 1", "Archer 2", "Shield 1"), (play.Unit(0), play.Unit(1), play.Unit(2)));
        }

        [Fact]
        public void TwoLevel5ShieldsHaveNoNextLevelAndStayButLevel5ArchersMerge()
        {
            const string Fives = "[{\"Type\":1,\"Level\":5,\"TileIndex\":7},{\"Type\":1,\"Level\":5,\"TileIndex\":8},{\"Type\":0,\"Level\":5,\"TileIndex\":0},{\"Type\":0,\"Level\":5,\"TileIndex\":1}]";
            var play = Play.Start(Play.PastTutorial(units: Fives));
            // The level-5 shields stay as they are and throw nothing, while the level-5 archers
            // make a level 6; a restart keeps both results.
            play.Do("drag Tile7 Tile8", "wait 0.5", "drag Tile0 Tile1", "wait 0.5");
            Assert.Equal(("Shield 5", "Shield 5", "empty", "Archer 6"), (play.Unit(7), play.Unit(8), play.Unit(0), play.Unit(1)));
            Assert.DoesNotContain("Exception", play.Output.ToString());

            play = Play.Start(play.Folder);
            Assert.Equal(("Shield 5", "Shield 5", "Archer 6"), (play.Unit(7), play.Unit(8), play.Unit(1)));
        }

        [Fact]
        public void AUnitDroppedInThePitIsRemoved()
        {
            var play = Play.Start(Play.PastTutorial(units: Archers));
            // The pit removes the shield both from the board and from the saved units.
            play.Do("drag Tile2 Pit", "wait 0.5");
            Assert.Equal("empty", play.Unit(2));
            Assert.Equal(2, GameManager.Instance.Players.Count);
            Assert.DoesNotContain("\"Type\":1", Saved("units"));
            Assert.Equal(1, play.Count("pitParticle"));
        }

        [Fact]
        public void UnitsWinAStageTheirCoinsCanBeTappedInAndTheDeadStandAgain()
        {
            // Six level-3 archers on tiles 0 to 5, no coins, and power-up 2 from the ad.
            var folder = Play.PastTutorial(coins: 0, units: "[" + string.Join(",", Enumerable.Range(0, 6)
                .Select(i => $"{{\"Type\":0,\"Level\":3,\"TileIndex\":{i}}}")) + "]");
            PlayerPrefs.SetInt("SPU", 2);
            var play = Play.Start(folder);
            play.Do("tap ShowAd", "tap StartStage", "wait 0.2");
            // Killing the unit on tile 5 early checks that a fallen unit stands again after a win.
            var fallen = GameManager.Instance.Tiles[5].GetComponent<TileManager>().UnitOnIt.GetComponent<UnitBase>();
            fallen.Hit(1000);

            // The win raises the stage from 4 to 5 and brings the gems to 121. Ten coin drops lie
            // on the board, five enemies count toward Kill10Enemies, and all six units stand, with
            // tile 5 back to Archer 3.
            Time.timeScale = 4;
            Assert.True(play.Until(() => GameManager.Instance.gameState == GameManager.GameStatus.InEditMode, 40));
            Time.timeScale = 1;
            Assert.Equal(5, DataManager.Instance.Stage);
            Assert.True(play.Until(() => DataManager.Instance.Gem == 121, 2));
            Assert.Equal(1, play.Count("stageCompleteText"));
            Assert.Equal(10, GameManager.Instance.Coins.Count);
            Assert.Equal(5, MissionManager.Instance.Missions.Find(m => m.MissionType == MissionManager.MissionType.Kill10Enemies).Count);
            Assert.Equal(6, GameManager.Instance.Players.Count(p => !p.GetComponent<UnitBase>().Dead));
            Assert.Equal("Archer 3", play.Unit(5));

            // One tap on Coin10 takes the coins from 0 to 10.
            play.Do("tap Coin10", "wait 1.2");
            Assert.Equal(10, DataManager.Instance.Coin);
        }

        [Theory]
        [InlineData(-1, 2)]
        [InlineData(0, 4)]
        public void StrongPlayersDoubleAUnitsHit(int powerUp, float damage)
        {
            var folder = Play.PastTutorial(units: "[{\"Type\":0,\"Level\":1,\"TileIndex\":2}]");
            if (powerUp >= 0) PlayerPrefs.SetInt("SPU", powerUp);
            var play = Play.Start(folder);
            if (powerUp >= 0) play.Do("tap ShowAd");
            var archer = GameManager.Instance.Players[0];
            // The enemy is placed 4 to the right and the state is forced to battle, so the archer
            // lands one hit within 1.1 s.
            var enemy = Object.Instantiate(GameConstants.Instance.Enemies[0].Units[3],
                archer.transform.position + Vector3.right * 4, Quaternion.identity).GetComponent<EnemyBase>();
            GameManager.Instance.gameState = GameManager.GameStatus.InBattleMode;

            play.Wait(1.1f);
            Assert.Equal(enemy.BaseHealth - damage, enemy.Health);
        }

        [Fact]
        public void TooFewUnitsLoseTheStageAndTheBoardIsRebuiltFromTheSavedUnits()
        {
            // Writes raw saved entries: stage 10, the tutorial ended at -1, and five level-1
            // archers.
            var folder = Play.Saved(("stage", "10"), ("tutorialStage", "-1"), ("units", "[" + string.Join(",", Enumerable.Range(0, 5)
                .Select(i => $"{{\"Type\":0,\"Level\":1,\"TileIndex\":{i}}}")) + "]"));
            var play = Play.Start(folder);
            play.Do("tap StartStage");
            Time.timeScale = 5;
            // The stage is lost yet stays at 10, all five units are rebuilt standing from the
            // save, and no enemy is left.
            Assert.True(play.Until(() => GameManager.Instance.Players.Any(p => p.GetComponent<UnitBase>().Dead), 60));
            Assert.True(play.Until(() => GameManager.Instance.gameState == GameManager.GameStatus.InEditMode, 60));
            Time.timeScale = 1;
            Assert.Equal(1, play.Count("stageFailedText"));
            Assert.Equal(10, DataManager.Instance.Stage);
            Assert.Equal(5, GameManager.Instance.Players.Count(p => !p.GetComponent<UnitBase>().Dead));
            Assert.Empty(GameManager.Instance.Enemies);
        }

        [Fact]
        public void TheWholeTutorialRunsToItsGoodbyeAndAStartInTheMiddleResumes()
        {
            var play = Play.Start();
            // The waits match the dialogue steps; the first battle ends with one coin on the board
            // and a new line of dialogue.
            play.Wait(3).Do("tap ProceedButton", "wait 3", "tap ProceedButton", "wait 2", "tap Buy", "wait 1.5", "tap StartStage");
            Assert.True(play.Until(() => GameManager.Instance.Coins.Count == 1 && play.Dialogue != null && play.Dialogue.StartsWith("خدا رو شکر"), 30));
            // The coin from Coin5 pays for two more archers, filling tiles 1 to 3.
            play.Do("wait 1.2", "tap Coin5", "wait 2", "tap Buy", "tap Buy", "wait 1.5");
            Assert.Equal(("Archer 1", "Archer 1", "Archer 1"), (play.Unit(1), play.Unit(2), play.Unit(3)));

            // The tutorial refuses the drag from tile 2 to 3 but lets 1 onto 2 merge into a level
            // 2, reaching tutorial stage 14.
            play.Do("drag Tile2 Tile3", "wait 0.5");
            Assert.Equal("Archer 1", play.Unit(2));
            play.Do("drag Tile1 Tile2", "wait 1.5");
            Assert.Equal(("empty", "Archer 2"), (play.Unit(1), play.Unit(2)));
            Assert.Equal(14, DataManager.Instance.TutorialStage);

            // A restart in the middle of the tutorial keeps the board and goes on from that step.
            play = Play.Start(play.Folder);
            Assert.Equal(("Archer 2", "Archer 1"), (play.Unit(2), play.Unit(3)));
            play.Do("wait 0.5", "tap Buy", "wait 1.5", "tap StartStage");
            Assert.True(play.Until(() => GameManager.Instance.gameState == GameManager.GameStatus.InEditMode, 30));
            // A copy of the list is tapped through, because collected coins leave Coins, which
            // later counts 0.
            foreach (var coin in GameManager.Instance.Coins.ToList()) play.Do("tap " + coin.name);
            play.Do("wait 1.5", "drag Tile1 Tile0", "wait 1.5", "tap Buy", "tap Buy", "wait 1.5");
            Assert.Equal(5, GameManager.Instance.Players.Count);

            // The daily-login reward arrives as drops, which are waited out; then tile 12 and card
            // 2 are bought, and the tutorial's last line shows.
            play.Do("tap OpenMissionsPanel", "wait 1", "tap Claim 1", "wait 1", "tap DeactiveMissionsPanel", "wait 1.5");
            Assert.True(play.Until(() => GameManager.Instance.Coins.Count == 0, 12));
            play.Do("tap Tile12", "wait 1", "tap PurchasePanelDone", "wait 1.5", "tap Buy 2", "wait 1", "tap PurchasePanelDone", "wait 4");
            Assert.False(GameManager.Instance.Tiles[12].GetComponent<TileManager>().IsLock());
            Assert.False(BuyButtonsManager.Instance.Buttons[1].Locked);
            Assert.StartsWith("خب دیگه من میرم", play.Dialogue);

            // Proceeding ends the tutorial at stage -1, and the next start shows no dialogue.
            play.Do("tap ProceedButton", "wait 2");
            Assert.False(TutorialManager.Instance.TutorialActive);
            Assert.Equal(-1, DataManager.Instance.TutorialStage);
            play = Play.Start(play.Folder);
            Assert.False(TutorialManager.Instance.TutorialActive);
            Assert.Null(play.Dialogue);
        }
    }
}
