/*
 * Checks saved-game handling end to end through Play. Values stored under B64EnDe-encoded keys
 * load and are written back in that form. Values under the old plain keys move to encoded keys on
 * the first start. A unit under enemy attack dies only once. A changed Game.dll hash record makes
 * the session end at start. Each test starts its own game on a new data folder, and Stored reads a
 * value back the way the game writes it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SavedGameTests
    {
        /// <summary>
        /// Encodes the key and decodes the stored value, so a result of "80" means the game wrote
        /// the encoded form of 80.
        /// </summary>
        private static string Stored(string key) => B64EnDe.Base64Decode(PlayerPrefs.GetString(B64EnDe.Base64Encode(key)));

        [Fact]
        public void SavedGameIsReadBackUnderB64EnDeKeys()
        {
            var folder = Play.Saved(("stage", "5"), ("coin", "77"), ("gem", "9"), ("tutorialStage", "-1"),
                ("units", "[{\"Type\":1,\"Level\":2,\"TileIndex\":3}]"), ("items", "[{\"level\":12,\"name\":\"Tile\"}]"));
            var play = Play.Start(folder);

            Assert.Equal((77, 9, 5), (DataManager.Instance.Coin, DataManager.Instance.Gem, DataManager.Instance.Stage));
            // Type 1 at level 2 on tile 3 in the saved units reads back as "Shield 2", and the
            // items entry naming level 12 is expected to leave tile 12 unlocked.
            Assert.Equal("Shield 2", play.Unit(3));
            Assert.False(GameManager.Instance.Tiles[12].GetComponent<TileManager>().IsLock());

            // A change made through DataManager must reach the stored prefs at once, with no quit
            // or Save call in between.
            DataManager.Instance.Coin = 80;
            Assert.Equal("80", Stored("coin"));
        }

        [Fact]
        public void ValuesUnderTheOldPlainKeysMoveOverOnce()
        {
            var folder = Play.NewFolder();
            EngineHost.Reset(folder);
            PlayerPrefs.SetInt("coin", 33);
            PlayerPrefs.SetInt("gem", 44);
            PlayerPrefs.SetInt("stage", 6);
            PlayerPrefs.SetString("units", "[{\"Type\":0,\"Level\":1,\"TileIndex\":0}]");

            Play.Start(folder);
            Assert.Equal((33, 44, 6), (DataManager.Instance.Coin, DataManager.Instance.Gem, DataManager.Instance.Stage));
            // The plain key is gone after the first start, so the second start below must get the
            // same coins, stage and unit from the encoded keys alone.
            Assert.False(PlayerPrefs.HasKey("coin"));
            Assert.Equal("33", Stored("coin"));

            var again = Play.Start(folder);
            Assert.Equal((33, 6, "Archer 1"), (DataManager.Instance.Coin, DataManager.Instance.Stage, again.Unit(0)));
        }

        [Fact]
        public void AnEnemysAttacksWearAUnitDownUntilItDiesOnce()
        {
            var play = Play.Start(Play.PastTutorial(units: "[{\"Type\":1,\"Level\":1,\"TileIndex\":2}]"));
            var shield = GameManager.Instance.Tiles[2].GetComponent<TileManager>().UnitOnIt.GetComponent<UnitBase>();
            var enemy = Object.Instantiate(GameConstants.Instance.Enemies[0].Units[0],
                shield.transform.position + Vector3.right * 0.8f, Quaternion.identity).GetComponent<SwordsMan>();

            // Gives the fight up to 60 seconds of game time, which Until turns into a frame count
            // at the current time scale.
            Assert.True(play.Until(() => shield.Dead, 60));
            Assert.True(shield.Health <= 0);
            play.Wait(0.5f);
            // A hit after death must not kill the unit again, so exactly one die particle exists,
            // and the enemy is back to moving once its target is dead.
            shield.Hit(5);
            Assert.Equal(1, play.Count("shieldDieParticle"));
            Assert.Equal(EnemyBase.Status.Moving, enemy.state);
        }

        [Fact]
        public void AGameDllChangedAfterItsBuildQuitsAtStart()
        {
            var record = typeof(GameManager).Assembly.Location + ".sha256";
            var kept = File.ReadAllText(record);
            try
            {
                // Writes another 64-character value, the length of a SHA-256 hex string, so the
                // record no longer matches the assembly and genuine reports false.
                File.WriteAllText(record, new string('0', 64));
                Assert.False(Application.genuine);
                var play = Play.Start();
                Assert.True(play.Session.Ended);
            }
            finally
            {
                // Restores the record so that later tests, which read the same file beside
                // Game.dll, see the real hash again.
                File.WriteAllText(record, kept);
            }
            Assert.True(Application.genuine);
        }
    }
}
