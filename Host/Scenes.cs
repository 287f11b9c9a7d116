/*
 * Registers builders for the Loading and Game scenes. Loading makes the data and server managers
 * and gives the server manager the configured address. Game builds the camera, the GameConstants
 * with all unit, enemy, coin, particle and message prefabs, the managers, the canvas GUI, the tile
 * board, the pit, the purchase and tutorial objects, and the rabbit. At the end it fills every
 * empty serialized field left in root objects. The ButtonManager and SFXManager are made before
 * the canvas because its buttons and sliders call methods on them. The tutorial is built after the
 * canvas because it looks up canvas children by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Myket;
using Tutorial;
using UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UPersian.Components;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The game's two scenes, built in code as the engine would load them: "Loading" (0) and
    /// "Game" (1). The order in which objects are made is the order of their Awakes and Starts.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Layer indices written to GameObject.layer. GameConstants gets them as bit masks, for
        /// example PlayerLayer 8 becomes 1 &lt;&lt; 8 = 256.
        /// </summary>
        public const int PlayerLayer = 8;
        public const int EnemyLayer = 9;
        public const int PitLayer = 10;
        public const int TrapLayer = 11;

        /// <summary>
        /// Each name becomes an RtlText UI prefab stored in the GameConstants field of the same
        /// name.
        /// </summary>
        public static readonly string[] MessageNames =
        {
            "stageCompleteText", "stageFailedText", "noSpaceText", "noMoneyText", "noGemText",
            "buyPreviousCardsText", "purchaseFailedText", "noInternetError", "ErrorOccured", "UsedCode", "WrongCode"
        };

        /// <summary>
        /// The x positions of the three tile columns, left to right, 1.5 apart.
        /// </summary>
        private static readonly float[] ColumnX = { -5.5f, -4f, -2.5f };

        /// <summary>
        /// Program's options overwrite these two values before a scene is built. BuildLoading and
        /// BuildGame read them.
        /// </summary>
        public static string ServerUrl { get; set; } = "http://127.0.0.1:5080/api/info/";
        public static PurchaseManager.PurchaseMarket Market { get; set; } = PurchaseManager.PurchaseMarket.CafeBazaar;

        /// <summary>
        /// Rows are 1.2 apart from y = -3. For example, row 0 gives -3 and row 4 gives -3 + 4.8 =
        /// 1.8.
        /// </summary>
        public static float RowY(int row) => -3f + 1.2f * row;

        public static void Register()
        {
            EngineHost.RegisterScene("Loading", 0, BuildLoading);
            EngineHost.RegisterScene("Game", 1, BuildGame);
        }

        private static void BuildLoading()
        {
            new GameObject("DataManager", typeof(DataManager));
            // RequestManager shares the ServerManager's object. The URI field is written only
            // after both components exist.
            var server = new GameObject("ServerManager", typeof(ServerManager), typeof(RequestManager));
            Set(server.GetComponent<ServerManager>(), "URI", ServerUrl);
        }

        private static void BuildGame()
        {
            var camera = Obj("Main Camera", null, 0, 0, typeof(Camera), typeof(CameraCrop));
            camera.tag = "MainCamera";
            // A camera at z -10 sees the 2D objects placed at z 0 in front of it.
            camera.transform.position = new Vector3(0, 0, -10);
            Obj("EventSystem", null, 0, 0, typeof(EventSystem));
            Obj("DefaultSceneLoader", null, 0, 0, typeof(DefaultSceneLoader));

            // GameConstants is made before the managers, the GUI and GameManager, so it comes
            // earlier in Awake and Start order.
            var constants = BuildConstants();
            var buttons = Obj("ButtonManager", null, 0, 0, typeof(ButtonManager)).GetComponent<ButtonManager>();
            var sfx = BuildSfx();
            var music = Obj("BGMusic", null, 0, 0, typeof(AudioSource), typeof(MusicHandler));
            Obj("PowerUpManager", null, 0, 0, typeof(PowerUpManager));
            // Receives the ButtonManager and SFXManager as targets for the canvas buttons and
            // sliders. Returns both the GUI script and the canvas root.
            var gui = BuildCanvas(buttons, sfx, out var canvas);

            var game = BuildGameManager(constants);
            // The pit's 1.2 by 1.2 box on PitLayer is where GameConstants.pitLayer's mask (1 <<
            // 10) hits.
            var pit = Obj("Pit", null, -7.3f, 2.4f, typeof(Pit), typeof(BoxCollider2D));
            pit.layer = PitLayer;
            pit.GetComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
            var pitParticles = Obj("PitParticles", pit.transform, 0, 0);
            // Two inactive particle children under one holder. The holder, not the particles, goes
            // into Pit's particles field.
            for (var i = 0; i < 2; i++) Obj("PitParticle" + i, pitParticles.transform, 0, 0, typeof(ParticleSystem)).SetActive(false);
            Set(pit.GetComponent<Pit>(), "particles", pitParticles);
            Set(gui, "pit", pit);
            Obj("EndChecker", null, -9f, 0, typeof(EndChecker));
            Obj("RightBound", null, 8.5f, 0, typeof(RightBound));

            Obj("AdManager", null, 0, 0, typeof(AdManager));
            var purchase = Obj("PurchaseManager", null, 0, 0, typeof(PurchaseManager)).GetComponent<PurchaseManager>();
            // The store chosen by the --market option.
            Set(purchase, "market", Market);
            Set(purchase, "_myketStoreHandler", Obj("MyketStoreHandler", null, 0, 0, typeof(StoreHandler)).GetComponent<StoreHandler>());
            // Depends on BuildCanvas having already set gui's shopPanel. Get throws
            // MissingFieldException if the field name is wrong.
            Button("Recovery", Get<GameObject>(gui, "shopPanel").transform, purchase);
            Obj("MissionManager", null, 0, 0, typeof(MissionManager));
            // Runs after BuildCanvas because it finds StartStage, MissionsScrollView and the
            // mission card's Claim button by name.
            BuildTutorial(gui, canvas);

            var hole = Obj("RabitHole", null, 7f, -4.4f);
            // The rabbit starts 0.6 below its hole, the same as its down value.
            var rabbit = Obj("Rabit", hole.transform, 0, -0.6f, typeof(RabitManager), typeof(BoxCollider2D));
            var rabbitManager = rabbit.GetComponent<RabitManager>();
            Set(rabbitManager, "up", 0.6f);
            Set(rabbitManager, "down", -0.6f);
            Set(rabbitManager, "left", -0.3f);
            Set(rabbitManager, "right", 0.3f);
            Set(rabbitManager, "speed", 4f);

            // Only root objects are passed, since Fill recurses into children. The list is copied
            // first because Fill creates new objects while this loop runs.
            foreach (var go in EngineHost.SceneObjects.Where(g => g.transform.parent == null).ToList()) Fill(go);
        }

        private static GameConstants BuildConstants()
        {
            var gc = Obj("GameConstants", null, 0, 0, typeof(GameConstants)).GetComponent<GameConstants>();
            gc.playerLayer = 1 << PlayerLayer;
            gc.enemyLayer = 1 << EnemyLayer;
            gc.pitLayer = 1 << PitLayer;
            gc.trapSpikesLayer = 1 << TrapLayer;

            // Stats double per level. Archer power is 2 * 2^(l-1) and health 10 * 2^(l-1), so
            // level 3 gets power 8 and health 40 at range 6. Shields get power 1 to 16 and health
            // 30 to 480 at range 1.5.
            var archers = Enumerable.Range(1, 5).Select(l => UnitPrefab("Archer" + l, typeof(UnitBase), GameConstants.UnitTypes.Archer, l,
                2f * (1 << (l - 1)), 10f * (1 << (l - 1)), 6f)).ToList();
            var shields = Enumerable.Range(1, 5).Select(l => UnitPrefab("Shield" + l, typeof(Shield), GameConstants.UnitTypes.Shield, l,
                1f * (1 << (l - 1)), 30f * (1 << (l - 1)), 1.5f)).ToList();
            // One Players entry per unit type, each holding its five prefabs in level order 1 to
            // 5.
            Set(gc, "players", List(
                (Players)NewSerializable(typeof(Players), ("unitsType", GameConstants.UnitTypes.Archer), ("units", archers)),
                (Players)NewSerializable(typeof(Players), ("unitsType", GameConstants.UnitTypes.Shield), ("units", shields))));
            // Indexed by level - 1, so SwordsMan3 rewards 20.
            var rewards = new[] { 5, 10, 20, 50 };
            var swordsmen = Enumerable.Range(1, 4).Select(l => EnemyPrefab(l, rewards[l - 1])).ToList();
            Set(gc, "enemies", List((Enemies)NewSerializable(typeof(Enemies),
                ("enemiesType", GameConstants.EnemyTypes.SwordsMan), ("units", swordsmen))));

            // Each coin prefab lands in the field "coin" + value, from coin1 to coin20000. Set
            // throws if GameConstants lacks one of them.
            foreach (var value in new[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 20000 })
            {
                var coin = new GameObject("Coin" + value, typeof(SoftCurrency), typeof(SpriteRenderer), typeof(BoxCollider2D));
                Set(coin.GetComponent<SoftCurrency>(), "value", value);
                coin.GetComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
                Set(gc, "coin" + value, Prefab(coin));
            }
            // Read through gc.Coin1 after the loop has set the coin fields.
            Set(gc, "softCurrencyPrefab", gc.Coin1);
            Set(gc, "uiCoin", UiPrefab("UiCoin", typeof(Image), typeof(UICurrency)));
            // The same gem prefab serves both the gem and hardCurrencyPrefab fields.
            var gem = UiPrefab("Gem", typeof(Image), typeof(HardCurrency));
            Set(gc, "gem", gem);
            Set(gc, "hardCurrencyPrefab", gem);
            // Scene objects, not prefabs, placed at the top left.
            Set(gc, "coinPlace", Obj("CoinPlace", null, -7f, 4.5f));
            Set(gc, "gemPlace", Obj("GemPlace", null, -5f, 4.5f));

            foreach (var name in new[] { "spawnParticles", "mergeParticles", "enemySpawnParticle", "pitParticle", "shieldDieParticle", "enemyBloodParticle", "tileParticle" })
                Set(gc, name, Prefab(name, typeof(ParticleSystem), typeof(CFX3_AutoStopLoopedEffect)));
            gc.holdTileHighlightParticle = Prefab("holdTileHighlightParticle", typeof(ParticleSystem));
            gc.holdTileSparkParticle = Prefab("holdTileSparkParticle", typeof(ParticleSystem));
            gc.BuyButtonParticle = UiPrefab("BuyButtonParticle", typeof(ParticleSystem), typeof(CFX3_AutoStopLoopedEffect));
            gc.BuyTileParticle = Prefab("BuyTileParticle", typeof(ParticleSystem), typeof(CFX3_AutoStopLoopedEffect));
            gc.SwitchButtonsParticle = Prefab("SwitchButtonsParticle", typeof(ParticleSystem), typeof(CFX3_AutoStopLoopedEffect));
            // The outline particle carries a Sparks child particle. Prefab fills and stores both
            // together.
            var outline = new GameObject("tileOutlineHighlight", typeof(ParticleSystem));
            Obj("Sparks", outline.transform, 0, 0, typeof(ParticleSystem));
            Set(gc, "tileOutlineHighlight", Prefab(outline));

            foreach (var name in MessageNames)
            {
                var message = UiPrefab(name, typeof(RtlText));
                // GetField with no flags finds only public instance fields. Any other name goes
                // through Set, which also reaches private and base-class fields and throws if none
                // matches.
                var field = typeof(GameConstants).GetField(name);
                if (field != null) field.SetValue(gc, message);
                else Set(gc, name, message);
            }

            Set(gc, "leaderBoardCard", LeaderBoardCardPrefab("leaderBoardCard"));
            Set(gc, "leaderboardTopRanksCard", LeaderBoardCardPrefab("leaderboardTopRanksCard"));
            Set(gc, "leaderBoardNearMeRanksCard", LeaderBoardCardPrefab("leaderBoardNearMeRanksCard"));
            // Runs last so that only the GameConstants fields not assigned above get placeholders.
            // Fields already holding an object are skipped.
            Fill(gc.gameObject);
            return gc;
        }

        private static GameObject UnitPrefab(string name, Type type, GameConstants.UnitTypes unitType, int level, float power, float health, float range)
        {
            var go = new GameObject(name, type, typeof(BoxCollider2D), typeof(Animator), typeof(SpriteRenderer));
            go.layer = PlayerLayer;
            // The cast requires the component type to derive from UnitBase. Shield passes.
            var unit = (UnitBase)go.GetComponent(type);
            Set(unit, "type", unitType);
            Set(unit, "level", level);
            Set(unit, "attackPower", power);
            Set(unit, "baseHealth", health);
            Set(unit, "attackRange", range);
            var collider = go.GetComponent<BoxCollider2D>();
            // The box is 0.8 by 1, raised 0.4 so its bottom sits near the object's origin.
            collider.size = new Vector2(0.8f, 1f);
            collider.offset = new Vector2(0, 0.4f);
            // The event time is computed from AttackSpeed after the stat fields are set. An
            // AttackSpeed of 2 would put the event at 0.5.
            go.GetComponent<Animator>().AddEvent("Attack", 1f / unit.AttackSpeed, "AttackAnim");
            return Prefab(go);
        }

        private static GameObject EnemyPrefab(int level, int reward)
        {
            var go = new GameObject("SwordsMan" + level, typeof(SwordsMan), typeof(BoxCollider2D), typeof(Animator), typeof(SortingGroup), typeof(SpriteRenderer));
            go.layer = EnemyLayer;
            var enemy = go.GetComponent<SwordsMan>();
            Set(enemy, "type", GameConstants.EnemyTypes.SwordsMan);
            Set(enemy, "level", level);
            Set(enemy, "reward", reward);
            // Stats double per level: SwordsMan4 gets health 6 * 8 = 48 and power 8. Every level
            // has range 1.2.
            Set(enemy, "baseHealth", 6f * (1 << (level - 1)));
            Set(enemy, "attackPower", 1f * (1 << (level - 1)));
            Set(enemy, "attackRange", 1.2f);
            var collider = go.GetComponent<BoxCollider2D>();
            collider.size = new Vector2(0.8f, 1f);
            collider.offset = new Vector2(0, 0.4f);
            // This event passes two method names, where player units pass only AttackAnim.
            go.GetComponent<Animator>().AddEvent("Attack", 1f / enemy.AttackSpeed, "AttackAnim", "CheckTargetDead");
            return Prefab(go);
        }

        /// <summary>
        /// Made with a null parent, so the card is a root UI object until Prefab takes it. The
        /// three label objects are assigned to the card's name, rank and stage fields.
        /// </summary>
        private static GameObject LeaderBoardCardPrefab(string name)
        {
            var go = Ui(name, null, typeof(Image), typeof(LeaderBoardCard));
            var card = go.GetComponent<LeaderBoardCard>();
            card.name = Label("Name", go.transform).gameObject;
            card.rank = Label("Rank", go.transform).gameObject;
            card.stage = Label("Stage", go.transform).gameObject;
            return Prefab(go);
        }

        private static SFXManager BuildSfx()
        {
            var sfx = Obj("SFXManager", null, 0, 0, typeof(SFXManager)).GetComponent<SFXManager>();
            Set(sfx, "sfxHolder", Obj("SfxHolder", sfx.transform, 0, 0));
            // One shared Sound prefab. Each of the twelve sound fields gets its own one-element
            // list holding it.
            var sound = Prefab("Sound", typeof(AudioSource));
            foreach (var list in new[] { "spawnSound", "weaponThrowSound", "weaponHitSound", "swordHitSound", "victorySound", "defeatSound", "coinPickupSound", "moneySound", "purchaseSound", "mergeSound", "enemyDieSound", "unitDieSound" })
                Set(sfx, list, List(sound));
            return sfx;
        }

        private static GameObject BuildGameManager(GameConstants constants)
        {
            var go = Obj("GameManager", null, 0, 0, typeof(Utils), typeof(GameManager));
            var tiles = Obj("GroundTiles", go.transform, 0, 0);
            // Tiles are named column * 5 + row. For example, column 1, row 2 gives Tile7 at (-4,
            // RowY(2) = -0.6). Tile0 to Tile4 form the left column.
            for (var column = 0; column < 3; column++)
            for (var row = 0; row < 5; row++)
            {
                var tile = Obj("Tile" + (column * 5 + row), tiles.transform, ColumnX[column], RowY(row),
                    typeof(SpriteRenderer), typeof(TileManager), typeof(BoxCollider2D));
                tile.GetComponent<BoxCollider2D>().size = new Vector2(1.4f, 1.1f);
            }
            var spawns = Obj("SpawnPoints", go.transform, 0, 0);
            // One spawn point per row at x 9.5, 0.2 above the row, so row 0 spawns at y -2.8.
            for (var row = 0; row < 5; row++) Obj("SpawnPoint" + row, spawns.transform, 9.5f, RowY(row) + 0.2f);
            // GameManager is given the two parent objects, not lists of their children.
            Set(go.GetComponent<GameManager>(), "groundTiles", tiles);
            Set(go.GetComponent<GameManager>(), "spawnPointsParent", spawns);
            return go;
        }

        private static InGameGuiManager BuildCanvas(ButtonManager bm, SFXManager sfx, out GameObject canvas)
        {
            canvas = Ui("Canvas", null, typeof(Canvas), typeof(InGameGuiManager));
            var gui = canvas.GetComponent<InGameGuiManager>();
            var c = canvas.transform;
            Set(gui, "canvas", canvas);

            // Home buttons, currencies, stage, battle controls
            var home = Ui("HomeButtons", c);
            Button("OpenSettings", home.transform, bm);
            Button("OpenLeaderBoard", home.transform, bm);
            var missionsButton = Button("OpenMissionsPanel", home.transform, bm);
            // The MissionButtonManager is added to the button's own object, and its tik field gets
            // a Tick image child.
            missionsButton.AddComponent<MissionButtonManager>();
            Set(missionsButton.GetComponent<MissionButtonManager>(), "tik", Ui("Tick", missionsButton.transform, typeof(Image)));
            Set(gui, "missionsButton", missionsButton);
            var adButton = Button("ShowAd", home.transform, bm);
            adButton.AddComponent<AdButtonManager>();
            var adManagerButton = adButton.GetComponent<AdButtonManager>();
            Set(adManagerButton, "adStatus", Label("AdStatus", adButton.transform));
            var holder = Ui("AdTimerHolder", adButton.transform);
            Set(adManagerButton, "holder", holder);
            // The same holder object fills both the private holder field and the public
            // adTimeTextHolder field.
            adManagerButton.adTimeTextHolder = holder;
            Set(adManagerButton, "adTimer", Label("AdTimer", holder.transform));
            Set(gui, "adButton", adButton);

            var gemAndCoin = Ui("GemAndCoin", c);
            Set(gui, "moneyText", Label("MoneyText", gemAndCoin.transform).gameObject);
            Set(gui, "gemText", Label("GemText", gemAndCoin.transform).gameObject);
            Button("OpenShopAndScrollToCoin", gemAndCoin.transform, bm);
            var shopButton = Button("OpenShopAndScrollToGem", gemAndCoin.transform, bm);
            var stage = Ui("Stage", c);
            Set(gui, "stageObject", stage);
            Set(gui, "stageText", Label("StageText", stage.transform).gameObject);
            var midBattle = Ui("MidBattleCoin", c);
            Set(gui, "midBattleCoinObj", midBattle);
            Set(gui, "midBattleCoin", Label("MidBattleCoinText", midBattle.transform).gameObject);
            // StartStage and ForfeitStage are kept to hand their transforms to
            // CanvasComponentsManager below. BuildTutorial also finds StartStage by this name.
            var startStage = Button("StartStage", c, bm);
            var forfeit = Button("ForfeitStage", c, bm);

            // The unit cards
            var buyButtons = Ui("BuyButtons", c, typeof(ScrollRect), typeof(BuyButtonsManager));
            // Per level: (price, discounted price, hard-currency price), indexed by level - 1. For
            // example, level 3 costs 160, 80 discounted, or 150. Each level's price is four times
            // the one before.
            var prices = new[] { (10, 5, 0), (40, 20, 50), (160, 80, 150), (640, 320, 400), (2560, 1280, 1000) };
            var cards = new List<BuyButtonCard>();
            for (var level = 1; level <= 5; level++)
            {
                var card = Ui("Buy", buyButtons.transform, typeof(Image), typeof(Button), typeof(BuyButtonCard));
                var cardScript = card.GetComponent<BuyButtonCard>();
                // Each card's button calls Buy on that card's own BuyButtonCard, not on the
                // ButtonManager.
                card.GetComponent<Button>().onClick.AddPersistentCall(cardScript, "Buy");
                Set(cardScript, "level", level);
                Set(cardScript, "image", card.GetComponent<Image>());
                Set(cardScript, "price", Label("Price", card.transform));
                Set(cardScript, "_priceValue", prices[level - 1].Item1);
                Set(cardScript, "_priceValueDiscounted", prices[level - 1].Item2);
                Set(cardScript, "_priceInHardCurrency", prices[level - 1].Item3);
                var lockIcon = Ui("Lock", card.transform, typeof(Image), typeof(Animator), typeof(Lock));
                Set(cardScript, "lockObj", lockIcon);
                cards.Add(cardScript);
            }
            var buyManager = buyButtons.GetComponent<BuyButtonsManager>();
            Set(buyManager, "buttons", cards);
            Set(buyManager, "_scrollRect", buyButtons.GetComponent<ScrollRect>());
            buyManager.particle = Ui("SwitchParticle", buyButtons.transform, typeof(ParticleSystem));
            // The GUI gets the card objects in level order 1 to 5.
            Set(gui, "buyButtons", cards.Select(x => x.gameObject).ToList());
            var switchButton = Ui("Switch", buyButtons.transform, typeof(Image), typeof(Button), typeof(BuyButtonsSwitchManager));
            switchButton.GetComponent<Button>().onClick.AddPersistentCall(switchButton.GetComponent<BuyButtonsSwitchManager>(), "Switch");
            Set(switchButton.GetComponent<BuyButtonsSwitchManager>(), "wheel", Ui("Wheel", switchButton.transform, typeof(Image)));
            var assets = Ui("BuyButtonCardAssets", c, typeof(BuyButtonCardAssets)).GetComponent<BuyButtonCardAssets>();
            // Blank sprites named Archer1 to Archer5 and Shield1 to Shield5 stand for the card art
            // per level.
            assets.archerSprites = Enumerable.Range(1, 5).Select(l => new Sprite { name = "Archer" + l }).ToList();
            assets.shieldSprites = Enumerable.Range(1, 5).Select(l => new Sprite { name = "Shield" + l }).ToList();
            Ui("HoldToFillManager", c, typeof(HoldToFillManager));

            // CanvasComponentsManager gets the transforms of the groups built above. Its shop
            // field is the OpenShopAndScrollToGem button.
            var components = Ui("CanvasComponentsManager", c, typeof(CanvasComponentsManager)).GetComponent<CanvasComponentsManager>();
            Set(components, "homeButtons", home.transform);
            Set(components, "gemAndCoin", gemAndCoin.transform);
            Set(components, "buyButtons", buyButtons.transform);
            Set(components, "stage", stage.transform);
            Set(components, "midBattleCoin", midBattle.transform);
            Set(components, "startStage", startStage.transform);
            Set(components, "forfeit", forfeit.transform);
            Set(components, "shop", shopButton.transform);

            // Panels
            var settings = Panel("SettingsPanel", c);
            Set(gui, "settingsPanel", settings);
            Button("DeactiveSettings", settings.transform, bm);
            Set(gui, "nameInSettings", Label("NameInSettings", settings.transform));
            Button("OpenNamePanel", settings.transform, bm);
            Button("OpenCredits", settings.transform, bm);
            var musicSlider = Ui("MusicSlider", settings.transform, typeof(Slider));
            // The music slider goes through the ButtonManager. The SFX slider below calls
            // SetVolume on the SFXManager directly.
            musicSlider.GetComponent<Slider>().onValueChanged.AddPersistentCall(bm, "AdjustMusicVolume");
            Set(gui, "musicSlider", musicSlider);
            Set(gui, "musicSwitchButton", Button("SwitchMusic", settings.transform, bm));
            var sfxSlider = Ui("SfxSlider", settings.transform, typeof(Slider));
            sfxSlider.GetComponent<Slider>().onValueChanged.AddPersistentCall(sfx, "SetVolume");
            Set(gui, "sfxSlider", sfxSlider);
            Set(gui, "sfxSwitchButton", Button("SwitchSfx", settings.transform, bm));
            Button("Instagram", settings.transform, bm);
            Button("PaperWar", settings.transform, bm);
            Button("Telegram", settings.transform, bm);

            var credits = Panel("CreditsPanel", c);
            Set(gui, "creditsPanel", credits);
            Button("DeactiveCredits", credits.transform, bm);

            var editName = Panel("EditNamePanel", c);
            Set(gui, "editNamePanel", editName);
            Set(gui, "namePanel", Ui("NamePanel", editName.transform, typeof(InputField)));
            Button("EditNameDone", editName.transform, bm);
            Button("DeactiveEditNamePanel", editName.transform, bm);

            var exit = Panel("ExitConfirmPanel", c);
            Set(gui, "exitConfirmPanel", exit);
            Button("ExitApp", exit.transform, bm);
            Button("DeactiveExitConfirmPanel", exit.transform, bm);

            var confirm = Panel("ConfirmGoToShopPanel", c);
            Set(gui, "confirmGoToShopPanel", confirm);
            // This button is named OpenShopAndScrollToGem but calls DeactiveConfirmPanel first,
            // then OpenShopAndScrollToGem, both on the ButtonManager. The second button only
            // closes the panel.
            Button("DeactiveConfirmPanel", confirm.transform, bm, "OpenShopAndScrollToGem")
                .GetComponent<Button>().onClick.AddPersistentCall(bm, "OpenShopAndScrollToGem");
            Button("DeactiveConfirmPanel", confirm.transform, bm);

            var purchasePanel = Panel("PurchaseButtonPanel", c);
            purchasePanel.AddComponent<PriceVisualizer>();
            Set(gui, "purchaseButtonPanel", purchasePanel);
            Set(purchasePanel.GetComponent<PriceVisualizer>(), "priceText", Label("PriceText", purchasePanel.transform).gameObject);
            // The PurchasePanelDone button object is stored as the PriceVisualizer's
            // purchaseButton.
            Set(purchasePanel.GetComponent<PriceVisualizer>(), "purchaseButton", Button("PurchasePanelDone", purchasePanel.transform, bm));
            Button("DeactivePurchaseButtonPanel", purchasePanel.transform, bm);

            var leaderBoard = Panel("LeaderBoardPanel", c);
            Set(gui, "leaderBoardPanel", leaderBoard);
            Button("DeactiveLeaderBoard", leaderBoard.transform, bm);
            Set(gui, "leaderBoardContent", Ui("LeaderBoardContent", leaderBoard.transform));
            Set(gui, "myLeaderBoardContent", Ui("MyLeaderBoardContent", leaderBoard.transform));

            var missions = Panel("MissionsPanel", c);
            Set(gui, "missionsPanel", missions);
            Button("DeactiveMissionsPanel", missions.transform, bm);
            var scroll = Ui("MissionsScrollView", missions.transform, typeof(ScrollRect));
            // Maps each mission type to its GUI field and target count. AllMissionsDone's total of
            // 7 equals the number of other mission types listed.
            var totals = new Dictionary<MissionManager.MissionType, (string field, int total)>
            {
                [MissionManager.MissionType.Login] = ("missionCardLogin", 1),
                [MissionManager.MissionType.Buy10Units] = ("missionCardBuy10Units", 10),
                [MissionManager.MissionType.Buy100Units] = ("missionCardBuy100Units", 100),
                [MissionManager.MissionType.Kill10Enemies] = ("missionCardKill10Enemies", 10),
                [MissionManager.MissionType.Kill100Enemies] = ("missionCardKill100Enemies", 100),
                [MissionManager.MissionType.Watch1Ad] = ("missionCardWatch1Ad", 1),
                [MissionManager.MissionType.Watch10Ad] = ("missionCardWatch10Ad", 10),
                [MissionManager.MissionType.AllMissionsDone] = ("missionCardCompleteAll", 7)
            };
            // Each card is named MissionCard plus the enum name. Its Claim button calls Claim on
            // that card's own manager.
            foreach (var (type, (field, total)) in totals)
            {
                var card = Ui("MissionCard" + type, scroll.transform, typeof(MissionPanelCardManager));
                var manager = card.GetComponent<MissionPanelCardManager>();
                Set(manager, "missionType", type);
                Set(manager, "totalCount", total);
                Set(manager, "slider", Ui("Slider", card.transform, typeof(Slider)));
                Set(manager, "fill", Ui("Fill", card.transform, typeof(Image)));
                Set(manager, "sliderText", Label("SliderText", card.transform).gameObject);
                // BuildTutorial finds the login card's button under the name Claim.
                Button("Claim", card.transform, manager);
                Set(gui, field, card);
            }

            // Creates the ShopPanel and stores it in gui's shopPanel, which BuildGame reads
            // afterward to add the Recovery button.
            BuildShop(gui, c, bm);

            Ui("WaitScreen", c, typeof(Image), typeof(WaitScreen));
            Ui("UiHoverListener", c, typeof(UiHoverListener));
            return gui;
        }

        private static void BuildShop(InGameGuiManager gui, Transform c, ButtonManager bm)
        {
            // The shop panel starts inactive like the other panels, with ShopVisualHandler on the
            // panel itself.
            var shop = Panel("ShopPanel", c);
            shop.AddComponent<ShopVisualHandler>();
            var handler = shop.GetComponent<ShopVisualHandler>();
            Set(gui, "shopPanel", shop);
            Button("DeactiveShop", shop.transform, bm);
            var scroll = Ui("ShopScroll", shop.transform, typeof(ScrollRect));
            var content = Ui("Content", scroll.transform, typeof(VerticalLayoutGroup));
            Set(handler, "scrollRect", scroll.GetComponent<ScrollRect>());
            Set(handler, "content", content.transform);
            Set(handler, "mainVlg", content.GetComponent<VerticalLayoutGroup>());
            var offers = Ui("OfferSection", content.transform);
            var gems = Ui("GemSection", content.transform);
            var coins = Ui("CoinSection", content.transform);
            var gift = Ui("GiftCodeSection", content.transform, typeof(GiftCodeManager));
            Set(handler, "offerSectionGo", offers);
            Set(handler, "gemSectionGo", gems);
            Set(handler, "offerSection", offers.transform);
            Set(handler, "gemSection", gems.transform);
            Set(handler, "coinSection", coins.transform);
            Set(handler, "giftCodeSection", gift.transform);
            Set(handler, "gemSectionPackageHolder", Ui("GemPackages", gems.transform).transform);
            // The four snap buttons call methods on the ShopVisualHandler, not on the
            // ButtonManager.
            foreach (var snap in new[] { "SnapToOffers", "SnapToGemSection", "SnapToCoinSection", "SnapToGiftCodeSection" })
                Button(snap, shop.transform, handler);
            for (var i = 1; i <= 3; i++) Button("BuyCoin" + i, coins.transform, bm);
            Set(gift.GetComponent<GiftCodeManager>(), "inputField", Ui("GiftCodeInput", gift.transform, typeof(InputField)).GetComponent<InputField>());
            Button("Submit", gift.transform, gift.GetComponent<GiftCodeManager>());

            // The package card is built with no parent, so it is a root UI object until Prefab
            // takes it out of the scene as the handler's shopPackagePrefab.
            var package = Ui("ShopPackage", null, typeof(Image), typeof(ShopPackageCard));
            var card = package.GetComponent<ShopPackageCard>();
            Set(card, "bgImage", package.GetComponent<Image>());
            Set(card, "amountText", Label("Amount", package.transform));
            var normal = Ui("NormalPrice", package.transform);
            Set(card, "normalPrice", normal);
            Set(card, "normalPriceText", Label("NormalPriceText", normal.transform));
            var discounted = Ui("DiscountedPrice", package.transform);
            Set(card, "discountedPrice", discounted);
            Set(card, "discountedPriceBeforeText", Label("PriceBefore", discounted.transform));
            Set(card, "discountedPriceNowText", Label("PriceNow", discounted.transform));
            Button("Purchase", package.transform, card);
            Set(handler, "shopPackagePrefab", Prefab(package));
            // Six blank sprites named Package0 to Package5.
            handler.shopPackageImages = Enumerable.Range(0, 6).Select(i => new Sprite { name = "Package" + i }).ToArray();
            handler.normalShopPackageBackground = new Sprite { name = "NormalBackground" };
            handler.discountedShopPackageBackground = new Sprite { name = "DiscountedBackground" };
        }

        private static void BuildTutorial(InGameGuiManager gui, GameObject canvas)
        {
            var go = Obj("TutorialManager", null, 0, 0, typeof(TutorialManager));
            var tm = go.GetComponent<TutorialManager>();
            var c = canvas.transform;

            // The overlay is a world-space sprite, not a canvas child, tinted black at 30 percent
            // alpha.
            var overlay = Obj("Overlay", null, 0, 0, typeof(SpriteRenderer));
            overlay.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0.3f);
            Set(tm, "overlay", overlay.GetComponent<SpriteRenderer>());
            // These RectTransform casts hold because Ui always gives the object a RectTransform.
            Set(tm, "overlayMaskTransform", (RectTransform)Ui("OverlayMask", c).transform);
            var lord = Ui("Lord", c, typeof(Image), typeof(Animator));
            Set(tm, "lord", lord);

            var dialogue = Ui("DialogueBox", c, typeof(Image));
            Set(tm, "dialogueBox", dialogue);
            Set(tm, "dialogueBoxTransform", (RectTransform)dialogue.transform);
            Set(tm, "dialogueBoxImage", dialogue.GetComponent<Image>());
            Set(tm, "dialogueBoxText", Label("DialogueText", dialogue.transform));

            var hand = Ui("Hand", c, typeof(Image));
            Set(tm, "hand", hand);
            Set(tm, "handTransform", (RectTransform)hand.transform);
            var dragHand = Ui("DragHand", c, typeof(ControllableHand), typeof(Image));
            var controllable = dragHand.GetComponent<ControllableHand>();
            Set(controllable, "hand", dragHand);
            Set(controllable, "handTransform", (RectTransform)dragHand.transform);
            Set(controllable, "handImage", dragHand.GetComponent<Image>());
            Set(tm, "controllableHand", controllable);

            var proceed = Button("ProceedButton", c, tm);
            Set(tm, "proceedButton", proceed);
            Set(tm, "proceedButtonTransform", (RectTransform)proceed.transform);
            Set(tm, "proceedButtonText", Label("ProceedText", proceed.transform));
            // The proceed button's size is given here as 300 by 80.
            Set(tm, "pButtonSize", new Vector2(300, 80));

            // These lookups depend on names from BuildCanvas. A renamed StartStage gives Find null
            // and a NullReferenceException. Renamed Claim or DeactiveMissionsPanel objects would
            // leave those tutorial fields null.
            Set(tm, "startStageButton", canvas.transform.Find("StartStage").gameObject);
            var missions = gui.MissionsPanel.transform;
            Set(tm, "missionsScrollView", missions.Find("MissionsScrollView").GetComponent<ScrollRect>());
            Set(tm, "firstMissionsCard", (RectTransform)gui.missionCardLogin.transform);
            Set(tm, "firstMissionsCardAcquireButton", (RectTransform)gui.missionCardLogin.transform.Find("Claim"));
            Set(tm, "missionPanelCloseButton", (RectTransform)missions.Find("DeactiveMissionsPanel"));
        }
    }
}
