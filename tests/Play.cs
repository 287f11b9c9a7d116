using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One run of the game as ./play runs it, on a new data folder unless one is given. The engine
    /// stand-in is one per process, so tests run one at a time.
    /// </summary>
    public sealed class Play
    {
        // Nothing listens on port 1: the game plays offline.
        public const string Offline = "http://127.0.0.1:1/api/info/";

        public readonly Session Session;
        public readonly StringWriter Output = new StringWriter();

        private Play(string folder)
        {
            Session = new Session(folder, Output);
        }

        public string Folder => Session.DataFolder;

        public static string NewFolder() => Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>Starts the game and runs it until the game scene is up and the wait screen gone,
        /// at this time scale from the start.</summary>
        public static Play Start(string folder = null, string server = Offline,
            PurchaseManager.PurchaseMarket market = PurchaseManager.PurchaseMarket.CafeBazaar, float timeScale = 1)
        {
            Scenes.ServerUrl = server;
            Scenes.Market = market;
            var play = new Play(folder ?? NewFolder());
            play.Session.Start();
            Time.timeScale = timeScale;
            for (var i = 0; i < 1500 && !play.Loaded; i++) play.Session.Frame();
            Assert.True(play.Loaded, "the game scene did not load");
            play.Wait(0.1f);
            return play;
        }

        private bool Loaded => GameManager.Instance != null && GameObject.Find("WaitScreen") == null;

        /// <summary>A saved game in the game's own format (B64EnDe keys and values), written
        /// before the game starts.</summary>
        public static string Saved(params (string key, string value)[] items)
        {
            var folder = NewFolder();
            EngineHost.Reset(folder);
            foreach (var (key, value) in items)
                PlayerPrefs.SetString(B64EnDe.Base64Encode(key), B64EnDe.Base64Encode(value));
            return folder;
        }

        /// <summary>Past the tutorial: stage 4 with these coins and gems.</summary>
        public static string PastTutorial(int coins = 500, int gems = 120, string units = "[]") =>
            Saved(("stage", "4"), ("coin", coins.ToString()), ("gem", gems.ToString()), ("units", units), ("tutorialStage", "-1"));

        public Play Do(params string[] commands)
        {
            foreach (var c in commands) Session.Do(c);
            return this;
        }

        public Play Wait(float seconds)
        {
            Session.Wait(seconds);
            return this;
        }

        /// <summary>Runs frames until the condition holds or the seconds of game time pass.</summary>
        public bool Until(Func<bool> condition, float seconds)
        {
            var frames = (int)(seconds / (EngineHost.FrameSeconds * Math.Max(Time.timeScale, 0.01f)));
            for (var i = 0; i < frames && !condition(); i++) Session.Frame();
            return condition();
        }

        public string Show() => Session.Show();

        public int Count(string name) =>
            EngineHost.SceneObjects.Count(g => g.activeInHierarchy && (g.name == name || g.name == name + "(Clone)"));

        public string Unit(int tile)
        {
            var unit = GameManager.Instance.Tiles[tile].GetComponent<TileManager>().UnitOnIt;
            if (unit == null) return "empty";
            var u = unit.GetComponent<UnitBase>();
            return $"{u.Type} {u.Level}";
        }

        public string Dialogue
        {
            get
            {
                var box = GameObject.Find("DialogueBox");
                return box == null ? null : box.transform.Find("DialogueText").GetComponent<UnityEngine.UI.Text>().text;
            }
        }

        public string Text(string name) => Session.Named(name, 1).GetComponent<UnityEngine.UI.Text>().text;

        /// <summary>Quits the game as ExitApp does (Application.quitting runs).</summary>
        public void Quit()
        {
            Application.Quit();
            Session.Frame();
        }
    }
}
