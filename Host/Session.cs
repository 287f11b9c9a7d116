/*
 * Drives the game from text commands. Start resets EngineHost on the data folder and loads scene
 * 0. Steps parses each command line into a lazy sequence of steps, and Do advances one engine
 * frame per step until the sequence ends or a quit is requested. Tap, Hold and Drag fake the
 * pointer: they set Input.mousePosition from the main camera and send Unity's mouse messages to
 * the object. Named resolves command arguments to active scene objects and reports misses on the
 * output writer. Show reads the running game's singletons and prints panels, tiles, enemies and
 * buttons as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Tutorial;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// One run of the game: starts the engine stand-in on a data folder, loads scene 0 and turns
    /// typed commands into the touches and keys a player would give. ./play and the tests share it.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Every message (misses, unknown commands, Show's text) goes here; it falls back to the
        /// console when no writer is given.
        /// </summary>
        private readonly TextWriter _out;

        public Session(string dataFolder, TextWriter output = null)
        {
            DataFolder = dataFolder;
            _out = output ?? Console.Out;
        }

        public string DataFolder { get; }

        /// <summary>
        /// Read after every frame by Do, so a quit stops a command part-way through its steps.
        /// </summary>
        public bool Ended => EngineHost.QuitRequested;

        /// <summary>
        /// Must run before any command. The host is reset on the data folder first, then scenes are
        /// registered, then scene 0 is loaded by its index.
        /// </summary>
        public void Start()
        {
            EngineHost.Reset(DataFolder);
            Scenes.Register();
            EngineHost.LoadScene(0);
        }

        public void Frame() => EngineHost.Frame();

        /// <summary>Runs a command to its end.</summary>
        public void Do(string line)
        {
            // The loop pulls one step, then runs one frame, so each action lands before the next
            // one is sent. A command that yields nothing, such as show, an unknown word or an
            // empty line, runs no frame at all.
            foreach (var _ in Steps(line))
            {
                Frame();
                if (Ended) return;
            }
        }

        /// <summary>
        /// Formatted with the invariant culture so Seconds parses it back in any locale; 1.5 stays
        /// "1.5", never "1,5".
        /// </summary>
        public void Wait(float seconds) => Do("wait " + seconds.ToString(CultureInfo.InvariantCulture));

        /// <summary>The command as a sequence of frames: each step is followed by one frame.</summary>
        public IEnumerable<bool> Steps(string line)
        {
            // RemoveEmptyEntries collapses repeated spaces, so "tap  Play" and "tap Play" give the
            // same parts.
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) yield break;
            switch (parts[0])
            {
                case "tap":
                    // An optional third word picks the n-th object of that name. "tap Card 2" taps
                    // the second active Card, and "tap Card" or an unparsable count taps the
                    // first. A miss still costs one frame.
                    var tapped = Named(parts.ElementAtOrDefault(1), int.TryParse(parts.ElementAtOrDefault(2), out var n) ? n : 1);
                    if (tapped != null) Tap(tapped);
                    yield return true;
                    break;
                case "hold":
                    // The count is only read when four words are given. "hold Card 2 1.5" holds
                    // the second Card for 1.5 s, and "hold Card 1.5" holds the first. With three
                    // words the third is always taken as the time.
                    var counted = parts.Length > 3;
                    var held = Named(parts.ElementAtOrDefault(1), counted && int.TryParse(parts[2], out n) ? n : 1);
                    if (held == null) break;
                    // A hold forwards every frame of Hold, so its length in frames follows the
                    // time given.
                    foreach (var step in Hold(held, Seconds(parts.ElementAtOrDefault(counted ? 3 : 2)))) yield return step;
                    break;
                case "drag":
                    foreach (var step in Drag(parts.ElementAtOrDefault(1), parts.ElementAtOrDefault(2))) yield return step;
                    break;
                case "key":
                    // An unknown key name only prints a message, but the frame after it still
                    // runs.
                    if (Enum.TryParse<KeyCode>(parts.ElementAtOrDefault(1), out var key)) Input.ReleaseKey(key);
                    else _out.WriteLine($"no key named {parts.ElementAtOrDefault(1)}");
                    yield return true;
                    break;
                case "type":
                    var field = Named(parts.ElementAtOrDefault(1), 1)?.GetComponent<InputField>();
                    // Everything after the field name becomes the text, rejoined with single
                    // spaces.
                    if (field != null) field.text = string.Join(" ", parts.Skip(2));
                    yield return true;
                    break;
                case "slide":
                    var slider = Named(parts.ElementAtOrDefault(1), 1)?.GetComponent<Slider>();
                    // The second argument is any number, not a time; Seconds is only the
                    // invariant-culture parser. A missing or bad number sets the slider to 0.
                    if (slider != null) slider.value = Seconds(parts.ElementAtOrDefault(2));
                    yield return true;
                    break;
                case "wait":
                    // Seconds are turned into whole frames by rounding. With frames of 0.1 s,
                    // "wait 0.26" gives round(2.6) = 3 frames. A missing or bad number gives 0
                    // frames.
                    var frames = (int)Math.Round(Seconds(parts.ElementAtOrDefault(1)) / EngineHost.FrameSeconds);
                    for (var i = 0; i < frames; i++) yield return true;
                    break;
                case "show":
                    // Show writes at once and yields no step, so the screen is read without
                    // advancing the game.
                    _out.Write(Show());
                    break;
                case "quit":
                    Application.Quit();
                    yield return true;
                    break;
                default:
                    _out.WriteLine($"unknown command: {parts[0]} (tap, hold, drag, key, type, slide, wait, show, quit)");
                    break;
            }
        }

        /// <summary>
        /// Invariant culture keeps "." as the decimal mark; any text that does not parse counts as
        /// 0.
        /// </summary>
        private static float Seconds(string text) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

        /// <summary>The n-th active object of that name; a copy's "(Clone)" may be left off.</summary>
        public GameObject Named(string name, int n)
        {
            // Only active objects count. A name matches exactly or with Unity's "(Clone)" suffix,
            // and Skip(n - 1) picks the n-th match in scene order, so n = 3 skips two matches.
            var found = EngineHost.SceneObjects.Where(g => g.activeInHierarchy && (g.name == name || g.name == name + "(Clone)"))
                .Skip(n - 1).FirstOrDefault();
            // A miss is reported with the count when it is above 1, for example "nothing named
            // Card (2) is there".
            if (found == null) _out.WriteLine($"nothing named {name}" + (n > 1 ? $" ({n})" : "") + " is there");
            return found;
        }

        /// <summary>
        /// Without a main camera the pointer sits at the screen origin, so handlers that read it
        /// still get a position.
        /// </summary>
        private static void PointAt(GameObject go) =>
            Input.mousePosition = Camera.main == null ? Vector3.zero : Camera.main.WorldToScreenPoint(go.transform.position);

        /// <summary>
        /// DontRequireReceiver lets a message reach objects without that handler without raising an
        /// error.
        /// </summary>
        private static void Send(GameObject go, string message) => go.SendMessage(message, SendMessageOptions.DontRequireReceiver);

        private static void Tap(GameObject go)
        {
            // A button gets the press and release too, for the pointer handlers wired on it (the
            // unit cards' hold-to-fill), then its click.
            PointAt(go);
            Send(go, "OnMouseDown");
            Send(go, "OnMouseUp");
            var button = go.GetComponent<Button>();
            if (button != null) button.onClick.Invoke();
            else Send(go, "OnMouseUpAsButton");
        }

        private IEnumerable<bool> Hold(GameObject go, float seconds)
        {
            // The press and the pointer position come before the first frame, as a real touch
            // would.
            PointAt(go);
            Send(go, "OnMouseDown");
            // The hold length in frames is rounded like wait; a time that rounds to 0 goes
            // straight from press to release.
            var frames = (int)Math.Round(seconds / EngineHost.FrameSeconds);
            for (var i = 0; i < frames; i++)
            {
                // The object can be destroyed during the hold, for example by a merge. Unity's
                // null check then stops the drags, and no release follows.
                if (go == null) break;
                Send(go, "OnMouseDrag");
                yield return true;
            }
            if (go == null) yield break;
            // A release sends both up messages and then the button click, so a hold that ends on
            // the object counts as a click.
            Send(go, "OnMouseUp");
            Send(go, "OnMouseUpAsButton");
            go.GetComponent<Button>()?.onClick.Invoke();
            yield return true;
        }

        private IEnumerable<bool> Drag(string from, string to)
        {
            // Both names are checked first, so a bad target stops the drag before anything is
            // pressed.
            var start = Named(from, 1);
            var end = Named(to, 1);
            if (start == null || end == null) yield break;
            // The press goes to the first 2D collider under the start object, which can be a
            // different object from the one named.
            var pressed = Physics2D.OverlapPointAll(start.transform.position).FirstOrDefault()?.gameObject;
            if (pressed == null)
            {
                _out.WriteLine($"nothing to press at {from}");
                yield break;
            }
            var camera = Camera.main;
            // Both ends are converted to screen space once; the pointer then moves in a straight
            // line between them.
            var a = camera.WorldToScreenPoint(start.transform.position);
            var b = camera.WorldToScreenPoint(end.transform.position);
            Input.mousePosition = a;
            Send(pressed, "OnMouseDown");
            yield return true;
            // The pointer moves in ten equal steps of a tenth of the way each, one frame per step.
            // With the press frame and the release frame, a full drag takes twelve frames.
            const int steps = 10;
            for (var i = 1; i <= steps; i++)
            {
                Input.mousePosition = Vector3.Lerp(a, b, i / (float)steps);
                if (pressed == null) break;
                Send(pressed, "OnMouseDrag");
                yield return true;
            }
            if (pressed == null) yield break;
            Send(pressed, "OnMouseUp");
            // As with a real touch, the as-button message fires only when the first collider at
            // the drop point is the object that was pressed.
            if (Physics2D.OverlapPointAll(end.transform.position).FirstOrDefault()?.gameObject == pressed)
                Send(pressed, "OnMouseUpAsButton");
            yield return true;
        }

        /// <summary>The screen as text.</summary>
        public string Show()
        {
            var s = new StringBuilder();
            var gui = InGameGuiManager.Instance;
            // Until both the game manager and the in-game GUI exist, the screen reads as loading,
            // so Show can be called before scene 0 has finished setting up.
            if (GameManager.Instance == null || gui == null)
            {
                s.AppendLine("Loading…");
                return s.ToString();
            }
            s.AppendLine($"Coins {DataManager.Instance.Coin}  Gems {DataManager.Instance.Gem}  Stage {DataManager.Instance.Stage}  ({GameManager.Instance.gameState})");

            // Each panel is paired with the name printed for it; a missing panel or wait screen is
            // skipped by the null check below.
            var panels = new (string name, GameObject go)[]
            {
                ("Settings", gui.SettingsPanel), ("Shop", gui.ShopPanel), ("Confirm go to shop", gui.ConfirmGoToShopPanel),
                ("Credits", gui.CreditsPanel), ("Leaderboard", gui.LeaderBoardPanel), ("Exit confirm", gui.ExitConfirmPanel),
                ("Edit name", gui.EditNamePanel), ("Missions", gui.MissionsPanel), ("Purchase", gui.PurchaseButtonPanel),
                ("Wait screen", WaitScreen.Instance?.gameObject)
            };
            var open = panels.Where(p => p.go != null && p.go.activeInHierarchy).Select(p => p.name).ToList();
            if (open.Count > 0) s.AppendLine("Open: " + string.Join(", ", open));
            // Detail lines are indented under "Open:" and only appear for panels that are active
            // in the hierarchy.
            if (gui.SettingsPanel.activeInHierarchy)
                s.AppendLine($"  name \"{gui.NameInSettings.text}\"  music {gui.MusicSlider.GetComponent<Slider>().value:0.##}  sfx {gui.SfxSlider.GetComponent<Slider>().value:0.##}" +
                             (SFXManager.Instance.Mute ? " (muted)" : ""));
            if (gui.PurchaseButtonPanel.activeInHierarchy)
                s.AppendLine($"  price {gui.PurchaseButtonPanel.GetComponent<PriceVisualizer>().PriceText.GetComponent<Text>().text} gems");
            if (gui.MissionsPanel.activeInHierarchy)
                foreach (var card in gui.MissionsPanel.GetComponentsInTree<MissionPanelCardManager>())
                    s.AppendLine($"  {card.gameObject.name.Replace("MissionCard", "")}: {card.transform.Find("SliderText").GetComponent<Text>().text}");
            if (gui.ShopPanel.activeInHierarchy)
                foreach (var card in gui.ShopPanel.GetComponentsInTree<ShopPackageCard>())
                    s.AppendLine("  package " + string.Join(" ", card.gameObject.GetComponentsInTree<Text>()
                        .Where(t => t.gameObject.activeInHierarchy && t.text != "").Select(t => t.text)));
            if (gui.LeaderBoardPanel.activeInHierarchy)
                foreach (var content in new[] { gui.LeaderBoardContent, gui.MyLeaderBoardContent })
                {
                    // The two leaderboard lists are told apart by which content object is being
                    // read. A card is marked as the player's by comparing its sprite with the one
                    // LeaderBoardManager sets on the player's own entry.
                    s.AppendLine(content == gui.LeaderBoardContent ? "  top:" : "  near me:");
                    foreach (var card in content.GetComponentsInTree<LeaderBoardCard>())
                        s.AppendLine($"    #{card.rank.GetComponent<Text>().text} {card.name.GetComponent<Text>().text} stage {card.stage.GetComponent<Text>().text}" +
                                     (card.GetComponent<Image>().sprite == GameConstants.Instance.MyCardLeaderBoardCardSprite ? "  (you)" : ""));
                }

            // Only direct children of the canvas are checked, and only names found in
            // Scenes.MessageNames are listed, with "(Clone)" removed.
            var messages = gui.Canvas.transform.Cast<Transform>().Select(t => t.gameObject)
                .Where(g => g.activeInHierarchy && Scenes.MessageNames.Contains(g.name.Replace("(Clone)", ""))).Select(g => g.name.Replace("(Clone)", "")).ToList();
            if (messages.Count > 0) s.AppendLine("Messages: " + string.Join(", ", messages));

            var dialogue = GameObject.Find("DialogueBox");
            if (dialogue != null) s.AppendLine($"Tutorial: \"{dialogue.transform.Find("DialogueText").GetComponent<Text>().text}\"");
            var proceed = GameObject.Find("ProceedButton");
            if (proceed != null) s.AppendLine($"  proceed: \"{proceed.transform.Find("ProceedText").GetComponent<Text>().text}\"");

            var ad = AdButtonManager.Instance;
            if (ad != null) s.AppendLine($"Ad: \"{ad.AdStatus.text}\"" + (ad.AdTimer.text != "" ? $" {ad.AdTimer.text}" : "") +
                                         (PowerUpManager.Instance.IsActive ? $" ({PowerUpManager.Instance.ActivePowerUp} active)" : ""));

            // Each buy card shows its level, then either "locked" or its price text.
            var cards = BuyButtonsManager.Instance.Buttons.Select(b => $"L{b.Get<int>("level")} " +
                (b.Locked ? "locked" : b.transform.Find("Price").GetComponent<Text>().text));
            s.AppendLine($"Cards ({BuyButtonsSwitchManager.Instance.CurrentState}): " + string.Join(" | ", cards));

            s.AppendLine("Tiles:");
            var tiles = GameManager.Instance.Tiles;
            for (var i = 0; i < tiles.Count; i++)
            {
                var tm = tiles[i].GetComponent<TileManager>();
                var unit = tm.UnitOnIt == null ? null : tm.UnitOnIt.GetComponent<UnitBase>();
                var what = tm.IsLock() ? "locked" : unit == null ? "empty" :
                    $"{unit.Type} L{unit.Level} hp {Hp(unit.Health)}" + (unit.Dead ? " dead" : "");
                // Index padded to two characters, description to 22 columns, so the tiles line up
                // as a grid.
                s.Append($"  {i,2}: {what,-22}");
                // A line ends after indices 4, 9, 14 and so on, giving five tiles per row.
                if (i % 5 == 4) s.AppendLine();
            }
            foreach (var enemy in GameManager.Instance.Enemies.Where(e => e != null))
            {
                var e = enemy.GetComponent<EnemyBase>();
                s.AppendLine($"Enemy {enemy.name.Replace("(Clone)", "")} L{e.Level} hp {Hp(e.Health)} at x {enemy.transform.position.x:0.0} y {enemy.transform.position.y:0.0}");
            }
            var coins = GameManager.Instance.Coins.Where(c => c != null).Select(c => c.name.Replace("(Clone)", "")).ToList();
            if (coins.Count > 0) s.AppendLine("Coins on the field: " + string.Join(", ", coins));

            // Distinct keeps buttons that share a name from being listed twice; the names are the
            // ones tap accepts.
            var buttons = EngineHost.SceneObjects.Where(g => g.activeInHierarchy && g.GetComponent<Button>() != null)
                .Select(g => g.name).Distinct();
            s.AppendLine("Buttons: " + string.Join(" ", buttons));
            return s.ToString();
        }

        /// <summary>
        /// An infinite or float-max health prints as "∞"; any other health keeps at most one
        /// decimal, so 12.34 shows as "12.3" and 10 as "10".
        /// </summary>
        private static string Hp(double hp) => double.IsInfinity(hp) || hp >= float.MaxValue ? "∞" : hp.ToString("0.#");
    }

    internal static class TreeExtensions
    {
        /// <summary>
        /// Depth-first: the root's own components first, then each child's subtree in order.
        /// Inactive children are included because iterating a transform visits every child.
        /// </summary>
        public static IEnumerable<T> GetComponentsInTree<T>(this GameObject root)
        {
            foreach (var c in root.GetComponents<T>()) yield return c;
            foreach (Transform child in root.transform)
                foreach (var c in child.gameObject.GetComponentsInTree<T>())
                    yield return c;
        }

        /// <summary>
        /// Reads a member of any object by its name through Build.Get, as Show does for a buy
        /// card's level.
        /// </summary>
        public static T Get<T>(this object target, string field) => Build.Get<T>(target, field);
    }
}
