/*
 * Runs a fixed, scripted tutorial as a list of stage methods that Start resumes from a saved
 * index. Each stage method shows or hides the dialogue, hand, proceed button and overlay mask, and
 * sets lock flags and permission targets. It then installs a done-checker delegate. Update polls
 * that checker every frame and, once it returns true, advances the index and invokes the next
 * method. Other components read the public lock flags and Permission methods to decide what the
 * player may do. When the index passes the end of the list, everything is unlocked and the saved
 * stage becomes -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using GameAnalyticsSDK;
using UI;
using UnityEngine;
using UnityEngine.UI;
using UPersian.Components;

namespace Tutorial
{
    /// <summary>
    /// Scene singleton through its base class. The stage list alternates between a setup method
    /// that waits for a player action and a Finish method that tears down its visuals and waits a
    /// short time. Stages 13 to 15 insert a Part2 step between the two.
    /// </summary>
    public class TutorialManager : MonoBehaviourSingleton<TutorialManager>
    {
        /// <summary>
        /// Index into _tutorialStages of the step now running. Stage methods also write their own
        /// index to DataManager.Instance.TutorialStage so a restart resumes there.
        /// </summary>
        private int _currentTutorialStage;
        private int _totalTutorialStage;
        /// <summary>
        /// Ordered step table built by InitTutorialStages. It is null when the tutorial was already
        /// finished at Start, so ProceedTutorialStage must not run in that case.
        /// </summary>
        private List<Action> _tutorialStages;

        /// <summary>
        /// Set true by every LockEverything call and false by UnlockEverything, so it stays true
        /// from the first stage until the tutorial finishes.
        /// </summary>
        public bool TutorialActive { get; private set; }
        /// <summary>
        /// The Lock flags below are read-only outside this class. Each stage first raises all of
        /// them through LockEverything, then lowers only the one or two its action needs.
        /// </summary>
        public bool LockTilePurchase { get; private set; }
        public bool LockUnitPurchase { get; private set; }
        public bool LockUnitCardPurchase { get; private set; }
        public bool LockUnitDrag { get; private set; }
        public bool LockUnitDragWhileCoinOnGround { get; private set; }
        public bool LockUnitMerge { get; private set; }
        public bool LockUnitDelete { get; private set; }
        public bool LockUnitFillPurchase { get; private set; }
        public bool LockBuyButtonsSwitch { get; private set; }
        public bool LockMissions { get; private set; }
        public bool LockUiButtons { get; private set; }
        public bool LockStartStage { get; private set; }

        [SerializeField] private GameObject dialogueBox;
        [SerializeField] private RectTransform dialogueBoxTransform;
        [SerializeField] private Image dialogueBoxImage;
        [SerializeField] private RtlText dialogueBoxText;
        [SerializeField] private GameObject hand;
        [SerializeField] private RectTransform handTransform;
        /// <summary>
        /// Animated drag hint between two points, used for the merge and reposition stages instead
        /// of the static hand.
        /// </summary>
        [SerializeField] private ControllableHand controllableHand;
        [SerializeField] private GameObject lord;
        [SerializeField] private GameObject proceedButton;
        [SerializeField] private RectTransform proceedButtonTransform;
        [SerializeField] private RtlText proceedButtonText;
        /// <summary>
        /// Full size of the proceed button. Its width animates from 0 up to pButtonSize.x, while
        /// the height stays pButtonSize.y.
        /// </summary>
        [SerializeField] private Vector2 pButtonSize;
        [SerializeField] private SpriteRenderer overlay;
        /// <summary>
        /// Cut-out in the dimming overlay. Stages move it over the control the player should use
        /// and scale it, with scale 0 hiding the cut-out.
        /// </summary>
        [SerializeField] private RectTransform overlayMaskTransform;
        [SerializeField] private GameObject startStageButton;
        [SerializeField] private ScrollRect missionsScrollView;
        [SerializeField] private RectTransform firstMissionsCard;
        [SerializeField] private RectTransform firstMissionsCardAcquireButton;
        [SerializeField] private RectTransform missionPanelCloseButton;

        /// <summary>
        /// Completion test for the current step. Update polls it each frame and clears it before
        /// advancing; null means nothing is being waited on.
        /// </summary>
        private Func<bool> _tutorialStageDoneChecker;
        /// <summary>
        /// Shared completion flag. Stages reset it to false and set it true either from a
        /// proceed-button click or from a background task after a short sleep.
        /// </summary>
        private bool _stageTimeCompleted = false;
        /// <summary>
        /// Click handler for the proceed button. It stays null until the button's reveal animation
        /// ends, so earlier clicks do nothing.
        /// </summary>
        private System.Action _onProceedButtonClick;

        /// <summary>
        /// Index of the one tile the player may buy. -1 together with _useAvailableTile false means
        /// no tile; only Stage14 sets it, to 12.
        /// </summary>
        private int _availableTileToBuy=-1;
        private bool _useAvailableTile=false;

        /// <summary>
        /// Targets checked by the PermissionTo methods. LockEverything does not reset these, so
        /// they keep their last values: 0 before Stage7, then 1/2/2, then drag 1 and drop 0 after
        /// Stage10.
        /// </summary>
        private int _dragUnit;
        private int _mergeTargetUnit;
        private int _dropUnitTargetTile;

        /// <summary>
        /// Hides all tutorial visuals first, then either resumes the tutorial or, when the saved
        /// stage is -1, unlocks everything and removes the lord and overlay tint.
        /// </summary>
        private void Start()
        {
            hand.SetActive(false);
            overlayMaskTransform.localScale = Vector3.zero;
            proceedButton.SetActive(false);
            dialogueBox.SetActive(false);

            // The saved value is a list index, because each stage writes its own position. Stage4
            // writes 6, which is the index of Stage4 in the list.
            _currentTutorialStage = DataManager.Instance.TutorialStage;

            // -1 is the finished marker written by TutorialFinish.
            if (_currentTutorialStage != -1)
            {
                InitTutorialStages();
                ProceedTutorialStage();
            }
            else
            {
                UnlockEverything();
                lord.SetActive(false);
                hand.SetActive(false);
                overlay.color=Color.clear;
            }
        }

        /// <summary>
        /// Drives the whole tutorial. Stage methods never advance themselves; they only install a
        /// checker that this loop evaluates once per frame.
        /// </summary>
        private void Update()
        {
            if (_tutorialStageDoneChecker != null)
                if (_tutorialStageDoneChecker())
                {
                    // The checker is cleared before advancing because TutorialStageDone runs the
                    // next stage synchronously, and that stage installs its own checker. Clearing
                    // afterwards would wipe the new one.
                    _tutorialStageDoneChecker = null;
                    TutorialStageDone();
                }
        }

        /// <summary>
        /// Holds 35 steps, indices 0 to 34. The TutorialStage values written by the stage methods
        /// (0, 2, 4, 6, 10 … 33) match the positions of those methods here, so reordering entries
        /// changes what saved values mean.
        /// </summary>
        private void InitTutorialStages()
        {
            _tutorialStages = new List<Action>
            {
                Stage1,
                Stage1Finish,
                Stage2,
                Stage2Finish,
                Stage3,
                Stage3Finish,
                Stage4,
                Stage4Finish,
                Stage5,
                Stage5Finish,
                Stage6,
                Stage6Finish,
                Stage7,
                Stage7Finish,
                Stage8,
                Stage8Finish,
                Stage9,
                Stage9Finish,
                Stage10,
                Stage10Finish,
                Stage11,
                Stage11Finish,
                Stage12,
                Stage12Finish,
                Stage13,
                Stage13Part2,
                Stage13Finish,
                Stage14,
                Stage14Part2,
                Stage14Finish,
                Stage15,
                Stage15Part2,
                Stage15Finish,
                Stage16,
                Stage16Finish
            };
        }

        /// <summary>
        /// Runs the step at the current index. When the index reaches Count, for example 35 after
        /// Stage16Finish, it finishes the tutorial instead.
        /// </summary>
        private void ProceedTutorialStage()
        {
            if (_currentTutorialStage < _tutorialStages.Count)
                _tutorialStages[_currentTutorialStage]();
            else
                TutorialFinish();
        }

        /// <summary>
        /// Called only from Update after a checker returns true, so each completed step advances
        /// the index by exactly one.
        /// </summary>
        private void TutorialStageDone()
        {
            _currentTutorialStage++;
            ProceedTutorialStage();
        }

        /// <summary>
        /// Bound to the on-screen proceed button. It does nothing while no handler is set, which
        /// covers the reveal animation and the time after a click.
        /// </summary>
        public void ProceedButton()
        {
            _onProceedButtonClick?.Invoke();
        }

        /// <summary>
        /// Writing -1 makes the next Start skip the tutorial entirely.
        /// </summary>
        private void TutorialFinish()
        {
            UnlockEverything();
            DataManager.Instance.TutorialStage = -1;
        }


        /// <summary>
        /// Allows a purchase only when tile purchase is unlocked, a tile has been offered and the
        /// index matches. In Stage14, index 12 returns true and index 11 returns false; outside
        /// Stage14, _useAvailableTile is false, so every index returns false.
        /// </summary>
        public bool PermissionToBuyTile(int index)
        {
            if (LockTilePurchase)
                return false;
            if (!_useAvailableTile)
                return false;
            if (index != _availableTileToBuy)
                return false;
            return true;
        }

        /// <summary>
        /// These three compare only against the targets stored by Stage7 and Stage10 and do not
        /// check the Lock flags themselves.
        /// </summary>
        public bool PermissionToDropUnit(int targetTile)
        {
            return _dropUnitTargetTile == targetTile;
        }

        public bool PermissionToDrag(int unit)
        {
            return unit == _dragUnit;
        }

        public bool PermissionToMerge(int target)
        {
            return target == _mergeTargetUnit;
        }

        


        #region HelpMethods

        /// <summary>
        /// Baseline for every step. Each stage and Finish method calls this first, then selectively
        /// lowers flags, so nothing stays unlocked from a previous step.
        /// </summary>
        private void LockEverything()
        {
            TutorialActive = true;
            // Scroll views are frozen as well, so the highlighted button and mission card stay
            // under the overlay cut-out.
            BuyButtonsManager.Instance.ScrollRect.horizontal = false;
            missionsScrollView.vertical = false;

            LockTilePurchase = true;
            LockUnitPurchase = true;
            LockUnitCardPurchase = true;
            LockUnitDrag = true;
            LockUnitDragWhileCoinOnGround = true;
            LockUnitFillPurchase = true;
            LockBuyButtonsSwitch = true;
            LockMissions = true;
            LockUiButtons = true;
            LockStartStage = true;
            LockUnitMerge = true;
            LockUnitDelete = true;
            // Withdraws any tile offer left over from Stage14.
            _useAvailableTile = false;
            _availableTileToBuy = -1;
        }

        /// <summary>
        /// Restores scrolling and clears every Lock flag. _useAvailableTile and _availableTileToBuy
        /// are left as they are.
        /// </summary>
        private void UnlockEverything()
        {
            TutorialActive = false;
            BuyButtonsManager.Instance.ScrollRect.horizontal = true;
            missionsScrollView.vertical = true;

            LockTilePurchase = false;
            LockUnitPurchase = false;
            LockUnitCardPurchase = false;
            LockUnitFillPurchase = false;
            LockUnitDrag = false;
            LockUnitDragWhileCoinOnGround = false;
            LockBuyButtonsSwitch = false;
            LockMissions = false;
            LockUiButtons = false;
            LockStartStage = false;
            LockUnitMerge = false;
            LockUnitDelete = false;
        }

        /// <summary>
        /// Shows the button collapsed to width 0 with empty text, widens it over 0.5 s after the
        /// delay, then types the text over 0.5 s. The click handler is attached only after typing
        /// finishes.
        /// </summary>
        private void ShowProceedButton(string text, System.Action onClick, float delay = 1f)
        {
            proceedButton.SetActive(true);
            proceedButtonText.text = "";
            // Resets the width on every show, so the widen tween always starts from zero even if a
            // previous hide was interrupted.
            proceedButtonTransform.sizeDelta = new Vector2(0, pButtonSize.y);
            proceedButtonTransform.DOSizeDelta(pButtonSize, 0.5f).SetDelay(delay).OnComplete(() =>
                proceedButtonText.DOText(text, 0.5f, true).OnComplete(() =>
                {
                    // The stage callback runs first, then HideProceedButton, so one click both
                    // completes the step and collapses the button.
                    _onProceedButtonClick = onClick;
                    _onProceedButtonClick += HideProceedButton;
                }));
        }

        /// <summary>
        /// Clears the handler immediately so repeated clicks during the 0.3 s collapse are ignored,
        /// then deactivates the button once the width tween completes.
        /// </summary>
        private void HideProceedButton()
        {
            _onProceedButtonClick = null;

            // The step-complete callback removes one trailing character from the label; the empty
            // check avoids Remove(-1) on an empty string.
            proceedButtonTransform.DOSizeDelta(new Vector2(0, pButtonSize.y), 0.3f).OnComplete(() =>
                proceedButton.SetActive(false)).OnStepComplete(() =>
                {
                    var length = proceedButtonText.text.Length;
                    if (length > 0) proceedButtonText.text = proceedButtonText.text.Remove(length - 1);
                });
        }

        /// <summary>
        /// Pops the box in from scale zero, a -45° tilt and full transparency. The rotation eases
        /// over 1 s with overshoot while the image fades in over 0.3 s.
        /// </summary>
        private void ShowDialogueBox(string text)
        {
            dialogueBox.SetActive(true);
            dialogueBoxText.text = text;
            dialogueBoxTransform.localScale = Vector3.zero;
            dialogueBoxTransform.rotation = Quaternion.Euler(0, 0, -45);
            dialogueBoxImage.color = new Color(1, 1, 1, 0);

            dialogueBoxTransform.DOLocalRotate(Vector3.zero, 1f).SetEase(Ease.OutBack);
            dialogueBoxImage.DOFade(1, 0.3f);
            // The target scale has x = -1, so the box ends mirrored horizontally.
            dialogueBoxTransform.DOScale(new Vector3(-1, 1, 1), 1f);
        }

        /// <summary>
        /// Reverses the show animation in 0.3 s and deactivates the box only after the scale tween
        /// completes.
        /// </summary>
        private void HideDialogueBox()
        {
            dialogueBoxTransform.DOLocalRotate(new Vector3(0, 0, -45), 0.3f);
            dialogueBoxImage.DOFade(0, 0.3f);
            dialogueBoxTransform.DOScale(0, 0.3f).OnComplete(() => dialogueBox.SetActive(false));
        }

        /// <summary>
        /// Locks every tile not named "Pit", then reopens only tile 2, which is the single slot
        /// used in the first battle.
        /// </summary>
        private void LockAllTiles()
        {
            foreach (var tile in GameManager.Instance.Tiles)
                if (tile.name != "Pit")
                    tile.GetComponent<TileManager>().Lock();
            
            // Unlocking after the blanket lock keeps the result independent of which tiles were
            // open before.
            GameManager.Instance.Tiles[2].GetComponent<TileManager>().Unlock();


        }

        /// <summary>
        /// Same pattern as LockAllTiles with tiles 1 to 3 open: three slots for the three units the
        /// stage-2 steps require.
        /// </summary>
        private void LockStage2Tiles()
        {
            foreach (var tile in GameManager.Instance.Tiles)
                if (tile.name != "Pit")
                    tile.GetComponent<TileManager>().Lock();
            
            GameManager.Instance.Tiles[1].GetComponent<TileManager>().Unlock();
            GameManager.Instance.Tiles[2].GetComponent<TileManager>().Unlock();
            GameManager.Instance.Tiles[3].GetComponent<TileManager>().Unlock();


        }

        /// <summary>
        /// Opens tiles 0 to 4, matching the five units Stage11 asks for.
        /// </summary>
        private void LockStage3Tiles()
        {
            foreach (var tile in GameManager.Instance.Tiles)
                if (tile.name != "Pit")
                    tile.GetComponent<TileManager>().Lock();

            for (var i = 0; i < 5; i++)
                GameManager.Instance.Tiles[i].GetComponent<TileManager>().Unlock();


        }

        private void LockStage4Tiles()
        {
            foreach (var tile in GameManager.Instance.Tiles)
                if (tile.name != "Pit")
                    tile.GetComponent<TileManager>().Lock();

            for (var i = 0; i < 10; i++)
                GameManager.Instance.Tiles[i].GetComponent<TileManager>().Unlock();


        }

        /// <summary>
        /// Opens tiles 0 to 9 plus every tile the player already owns, so a tile bought in Stage14
        /// stays usable in later steps.
        /// </summary>
        private void LockStage5Tiles()
        {
            foreach (var tile in GameManager.Instance.Tiles)
                if (tile.name != "Pit")
                    tile.GetComponent<TileManager>().Lock();

            for (var i = 0; i < 10; i++)
                GameManager.Instance.Tiles[i].GetComponent<TileManager>().Unlock();

            // Owned tiles are user items whose name contains "Tile". Their level field is used
            // directly as the index into GameManager.Instance.Tiles.
            var userTiles = DataManager.Instance.UserItems.FindAll(x => x.name.Contains("Tile"));

            foreach (var userTile in userTiles)
                GameManager.Instance.Tiles[userTile.level].GetComponent<TileManager>().Unlock();
        }

        #endregion


        /// <summary>
        /// Opening greeting. It saves index 0, puts the game on stage 1 and calls
        /// SetTutorialCoinAndGem, then waits for the proceed button.
        /// </summary>
        private void Stage1()
        {
            DataManager.Instance.TutorialStage = 0;
            LockEverything();
            LockAllTiles();
            _stageTimeCompleted = false;
            DataManager.Instance.Stage = 1;
            // Stage2 and Stage3 call this again, so resuming from those saved indices reaches the
            // same starting state.
            DataManager.Instance.SetTutorialCoinAndGem();

            ShowDialogueBox("سلام، من کوتول خان فرمانرواي شهر آترو هستم.");
            ShowProceedButton("سلام فرمانروا", () => _stageTimeCompleted = true);

            overlayMaskTransform.localScale = Vector3.zero;

            // Completes only through the proceed-button callback, which sets the flag.
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Hides the dialogue and waits about 0.5 s before the next line, giving the 0.3 s hide
        /// animation time to finish.
        /// </summary>
        private void Stage1Finish()
        {
            LockEverything();
            LockAllTiles();
            _stageTimeCompleted = false;

            HideDialogueBox();
            // The sleep runs on a worker thread and only sets the flag; the actual advance happens
            // later in Update on the main thread.
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });

            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        private void Stage2()
        {
            DataManager.Instance.TutorialStage = 2;
            LockEverything();
            LockAllTiles();
            _stageTimeCompleted = false;
            DataManager.Instance.Stage = 1;
            DataManager.Instance.SetTutorialCoinAndGem();

            ShowDialogueBox("هیولا ها بزودي حملاتشون رو شروع مي کنند. به کمکت احتیاج داریم.");
            ShowProceedButton("در خدمتم قربان", () => _stageTimeCompleted = true);

            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        private void Stage2Finish()
        {
            LockEverything();
            LockAllTiles();

            _stageTimeCompleted = false;

            HideDialogueBox();
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Dummy tween target. DOTween.To on it works purely as a 0.2 s timer before positioning
        /// the mask and hand; the target values 5, 10 and 0 are never read.
        /// </summary>
        private int temp { get; set; }
        /// <summary>
        /// First purchase: unlocks unit buying and, after the 0.2 s timer, places the mask cut-out
        /// and hand on the first buy button.
        /// </summary>
        private void Stage3()
        {
            DataManager.Instance.TutorialStage = 4;
            LockEverything();
            LockAllTiles();

            LockUnitPurchase = false;
            DataManager.Instance.Stage = 1;
            DataManager.Instance.SetTutorialCoinAndGem();


            LockUnitPurchase = false;
            ShowDialogueBox("ما براي دفاع به کوتوله هاي مدافع نیاز داریم. روي این دکمه بزن و یک کوتوله استخدام کن.");

            // Positions are read inside the timer callback, after the 0.2 s delay, not at the
            // moment the stage starts.
            DOTween.To(() => temp, x => temp = x, 5, 0.2f).OnComplete(() =>
            {
                var pos = BuyButtonsManager.Instance.Buttons[0].transform.position;
                overlayMaskTransform.position = new Vector3(pos.x, pos.y);
                // Cancels the local z left by the world-space assignment. With a local z of 5,
                // adding back × 5 (0,0,-5) gives z 0, keeping the mask on its parent's plane.
                overlayMaskTransform.localPosition += Vector3.back * overlayMaskTransform.localPosition.z;
                handTransform.position = BuyButtonsManager.Instance.Buttons[0].transform.position + Vector3.right * .5f +
                                         Vector3.down * .5f;
                overlayMaskTransform.DOScale(new Vector3(60f, 60f, 1), .5f);
                hand.SetActive(true);
            });

            // Done when exactly one unit exists. Tile 2 is the only open tile, so this is the
            // first hire.
            _tutorialStageDoneChecker = () => GameManager.Instance.Players.Count == 1;
        }
        private void Stage3Finish()
        {
            LockEverything();
            LockAllTiles();
            _stageTimeCompleted = false;
            HideDialogueBox();

            GameAnalytics.NewDesignEvent("Tutorial:Stage1:BuyCharacter");
            overlayMaskTransform.DOScale(0, .3f);
            hand.SetActive(false);
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });

            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Unlocks only the start button and highlights it with the hand offset 0.5 right and 0.5
        /// down, the same offset used throughout.
        /// </summary>
        private void Stage4()
        {
            DataManager.Instance.TutorialStage = 6;
            LockEverything();
            LockAllTiles();

            LockStartStage = false;
            DataManager.Instance.Stage = 1;
            var pos = startStageButton.transform.position;

            overlayMaskTransform.position = pos;
            handTransform.position = pos + Vector3.right * .5f + Vector3.down * .5f;
            overlayMaskTransform.DOScale(70, .5f);
            hand.SetActive(true);

            ShowDialogueBox("امیدوارم این کوتوله از پسش بر بیاد. حالا حمله رو شروع کن.");
            // Completes as soon as the game reports battle mode, that is, once the player presses
            // start.
            _tutorialStageDoneChecker = () => GameManager.Instance.gameState == GameManager.GameStatus.InBattleMode;
        }
        /// <summary>
        /// Clears all tutorial visuals and the overlay tint during the battle, then waits for the
        /// first dropped coin.
        /// </summary>
        private void Stage4Finish()
        {
            LockEverything();
            LockAllTiles();

            GameAnalytics.NewDesignEvent("Tutorial:Stage1:StartStage");
            HideDialogueBox();

            overlayMaskTransform.DOScale(0, .3f);
            overlay.DOFade(0, .3f);
            hand.SetActive(false);

            lord.SetActive(false);

            // Returns false until a coin exists. On the first coin it calls DontDestroy and
            // WaitUntilCollectPermission on it; these side effects run once, because Update clears
            // the checker when it returns true.
            _tutorialStageDoneChecker = () =>
            {
                if (GameManager.Instance.Coins.Count == 0)
                    return false;

                var coinInstance = GameManager.Instance.Coins[0].GetComponent<SoftCurrency>();
                coinInstance.DontDestroy();
                coinInstance.WaitUntilCollectPermission();
                return true;
            };
        }
        /// <summary>
        /// Highlights the coin held by Stage4Finish and waits for the player to collect it. It does
        /// not save TutorialStage, so a restart here resumes at saved index 6 (Stage4).
        /// </summary>
        private void Stage5()
        {
            LockEverything();
            LockAllTiles();
            // Switches the game stage to 2 for the following steps.
            DataManager.Instance.Stage = 2;
            // Coins[0] is read on every poll, so this relies on the coin kept by Stage4Finish
            // remaining first in the list.
            _tutorialStageDoneChecker = () => GameManager.Instance.Coins[0].GetComponent<SoftCurrency>().Collected;

            var pos = GameManager.Instance.Coins[0].transform.position;
            overlay.DOFade(.3f, .3f);
            overlayMaskTransform.position = pos;
            lord.SetActive(true);
            handTransform.position = pos + Vector3.right * .5f + Vector3.down * .5f;
            overlayMaskTransform.DOScale(50, .5f);

            hand.SetActive(true);

            ShowDialogueBox("خدا رو شکر پیروز شدیم. سکه رو بردار.\nبا سکه میتوني کوتوله هاي بیشتري استخدام کني.");
        }
        private void Stage5Finish()
        {
            LockEverything();
            LockAllTiles();
            GameAnalytics.NewDesignEvent("Tutorial:Stage1:CollectCoin");
            HideDialogueBox();

            hand.SetActive(false);
            overlayMaskTransform.DOScale(0, 0.3f);


            _stageTimeCompleted = false;
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Opens tiles 1 to 3 and asks for two more hires.
        /// </summary>
        private void Stage6()
        {
            DataManager.Instance.TutorialStage = 10;
            LockEverything();
            LockStage2Tiles();

            DataManager.Instance.Stage = 2;


            LockUnitPurchase = false;

            DOTween.To(() => temp, x => temp = x, 10, 0.2f).OnComplete(() =>
            {
                handTransform.position = BuyButtonsManager.Instance.Buttons[0].transform.position + Vector3.right * .5f +
                                         Vector3.down * .5f;
                var pos = BuyButtonsManager.Instance.Buttons[0].transform.position;
                overlayMaskTransform.position = new Vector3(pos.x, pos.y, 0);
                overlayMaskTransform.localPosition += Vector3.back * overlayMaskTransform.localPosition.z;
                overlayMaskTransform.DOScale(new Vector3(60f, 60f, 1), .5f);
                hand.SetActive(true);
            });
            ShowDialogueBox("دو تا کوتوله دیگه استخدام کن.");
            // One unit from stage 1 plus two new hires gives the target count of 3.
            _tutorialStageDoneChecker = () => GameManager.Instance.Players.Count == 3;
        }
        private void Stage6Finish()
        {
            LockEverything();
            LockStage2Tiles();

            HideDialogueBox();
            GameAnalytics.NewDesignEvent("Tutorial:Stage2:BuyCharacter");
            overlayMaskTransform.DOScale(0, .3f);
            hand.SetActive(false);
            _stageTimeCompleted = false;
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Merge lesson: allows only dragging the unit on tile 1 onto the unit at target 2, with
        /// drop tile 2.
        /// </summary>
        private void Stage7()
        {
            DataManager.Instance.TutorialStage = 12;

            LockEverything();
            LockStage2Tiles();

            DataManager.Instance.Stage = 2;

            LockUnitDrag = false;
            LockUnitMerge = false;

            // These three targets are what PermissionToDrag, PermissionToMerge and
            // PermissionToDropUnit compare against.
            _dragUnit = 1;
            _mergeTargetUnit = 2;
            _dropUnitTargetTile = 2;


            ShowDialogueBox("با ادغام کوتوله هاي یکسان در هم میتوني یک کوتوله سطح بالاتر بسازي. این دو تا رو بچسبون به هم.");
            // Places the mask 1/1.8 (about 56%) of the way from tile 2 toward tile 1, raised 0.3.
            // With tile 2 at x = 2 and tile 1 at x = 0, x = 2 − 2/1.8 ≈ 0.89; the 60×140 scale
            // then makes the cut-out tall enough for both.
            overlayMaskTransform.position = GameManager.Instance.Tiles[2].transform.position -
                                            (GameManager.Instance.Tiles[2].transform.position -
                                            GameManager.Instance.Tiles[1].transform.position) / 1.8f + Vector3.up * 0.3f;
            overlayMaskTransform.DOScale(new Vector3(60, 140), 0.3f);

            var pos1 = GameManager.Instance.Tiles[1].transform.position + Vector3.right * 0.5f + Vector3.down * 0.2f;
            var pos2 = GameManager.Instance.Tiles[2].transform.position + Vector3.right * 0.5f + Vector3.down * 0.4f;

            controllableHand.Show(new Vector2(pos1.x, pos1.y), new Vector2(pos2.x, pos2.y));

            // A merge turns three units into two, one of which has level 2. Both conditions are
            // needed so an unrelated count of 2 does not pass.
            _tutorialStageDoneChecker = () => GameManager.Instance.Players.Count == 2 &&
                                              GameManager.Instance.Players.Any(x => x.GetComponent<UnitBase>().Level == 2);
        }
        private void Stage7Finish()
        {
            LockEverything();
            LockStage2Tiles();


            HideDialogueBox();
            controllableHand.Hide();
            GameAnalytics.NewDesignEvent("Tutorial:Stage2:Merge");
            overlayMaskTransform.DOScale(0, .3f);

            _stageTimeCompleted = false;
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// After the merge one slot is free again, so buying is reopened to refill it.
        /// </summary>
        private void Stage8()
        {
            DataManager.Instance.TutorialStage = 14;
            LockEverything();
            LockStage2Tiles();

            DataManager.Instance.Stage = 2;


            LockUnitPurchase = false;
            ShowDialogueBox("حالا جا باز شد و میتوني باز هم کوتوله استخدام کني\nاینکار رو انجام بده.");

            DOTween.To(() => temp, x => temp = x, 0, 0.2f).OnComplete(() =>
            {
                var pos = BuyButtonsManager.Instance.Buttons[0].transform.position;
                overlayMaskTransform.position = new Vector3(pos.x, pos.y, 0);
                overlayMaskTransform.localPosition += Vector3.back * overlayMaskTransform.localPosition.z;
                handTransform.position = BuyButtonsManager.Instance.Buttons[0].transform.position + Vector3.right * .5f +
                                         Vector3.down * .5f;
                overlayMaskTransform.DOScale(new Vector3(60f, 60f, 1), .5f);
                hand.SetActive(true);
            });

            // Back to 3 units: the level-2 unit, the remaining level-1 unit and one new hire.
            _tutorialStageDoneChecker = () => GameManager.Instance.Players.Count == 3;
        }
        private void Stage8Finish()
        {
            LockEverything();
            LockStage2Tiles();
            HideDialogueBox();

            GameAnalytics.NewDesignEvent("Tutorial:Stage2:BuyCharacterToFillTiles");
            overlayMaskTransform.DOScale(0, .3f);
            hand.SetActive(false);


            _stageTimeCompleted = false;
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Second battle. It reopens the start button exactly as Stage4 does, with different
        /// dialogue.
        /// </summary>
        private void Stage9()
        {
            DataManager.Instance.TutorialStage = 16;
            LockEverything();
            LockStage2Tiles();

            LockStartStage = false;
            DataManager.Instance.Stage = 2;
            var pos = startStageButton.transform.position;

            overlayMaskTransform.position = pos;
            handTransform.position = pos + Vector3.right * .5f + Vector3.down * .5f;
            overlayMaskTransform.DOScale(70, .5f);
            hand.SetActive(true);

            ShowDialogueBox("دوباره حمله رو آغاز کن. هر هیولا که کشته میشه سکه اون میافته زمین.\nدر حین جنگ سکه ها رو جمع کن.");
            _tutorialStageDoneChecker = () => GameManager.Instance.gameState == GameManager.GameStatus.InBattleMode;
        }
        /// <summary>
        /// Removes the visuals during the fight. Unlike Stage4Finish, it waits for the whole battle
        /// to end.
        /// </summary>
        private void Stage9Finish()
        {
            LockEverything();
            LockStage2Tiles();

            HideDialogueBox();
            hand.SetActive(false);

            lord.SetActive(false);
            GameAnalytics.NewDesignEvent("Tutorial:Stage2:StartStage");
            overlayMaskTransform.DOScale(0, .3f);
            overlay.DOFade(0, .3f);
            // Edit mode means the battle is over and the board can be edited again.
            _tutorialStageDoneChecker = () => GameManager.Instance.gameState == GameManager.GameStatus.InEditMode;
        }
        /// <summary>
        /// Stage 3 opens tiles 0 to 4 and teaches moving a unit. Dragging is allowed even while
        /// coins are on the ground, with drop target tile 0.
        /// </summary>
        private void Stage10()
        {
            DataManager.Instance.TutorialStage = 18;
            LockEverything();
            LockStage3Tiles();
            lord.SetActive(true);
            DataManager.Instance.Stage = 3;

            LockUnitDrag = false;
            // The only step that lowers this flag.
            LockUnitDragWhileCoinOnGround = false;

            _dragUnit = 1;
            _dropUnitTargetTile = 0;


            overlay.DOFade(0.3f, 0.5f);
            ShowDialogueBox("دو خونه دیگه باز شد، هر کوتوله اي که خواستی میتوني بین خونه هاي خالی جا به جا کني.\nاین کوتوله رو جا به جا کن.");

            overlayMaskTransform.position = GameManager.Instance.Tiles[1].transform.position -
                                            (GameManager.Instance.Tiles[1].transform.position -
                                             GameManager.Instance.Tiles[0].transform.position) / 1.8f + Vector3.up * 0.1f;
            overlayMaskTransform.DOScale(new Vector3(60, 140), 0.3f);

            var pos1 = GameManager.Instance.Tiles[1].transform.position + Vector3.right * 0.5f + Vector3.down * 0.4f;
            var pos2 = GameManager.Instance.Tiles[0].transform.position + Vector3.right * 0.5f + Vector3.down * 0.2f;

            controllableHand.ResetKillState();
            controllableHand.Show(new Vector2(pos1.x, pos1.y), new Vector2(pos2.x, pos2.y));

            // Done when any unit's tile is at index 0 in GameManager.Instance.Tiles.
            _tutorialStageDoneChecker = () => GameManager.Instance.Players.Any(x =>
                GameManager.Instance.Tiles.IndexOf(x.GetComponent<UnitBase>().Tile) == 0);

        }
        private void Stage10Finish()
        {
            LockEverything();
            LockStage3Tiles();


            HideDialogueBox();
            GameAnalytics.NewDesignEvent("Tutorial:Stage3:RepositionUnit");
            overlayMaskTransform.DOScale(0, .3f);
            controllableHand.Hide();

            _stageTimeCompleted = false;
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Refill lesson: buying stays open until all five open tiles (0 to 4) hold a unit.
        /// </summary>
        private void Stage11()
        {
            DataManager.Instance.TutorialStage = 20;
            LockEverything();
            LockStage3Tiles();

            DataManager.Instance.Stage = 3;
            ShowDialogueBox("حالا با خرید کوتوله هاي بیشتر همه خونه هاي خالي رو پر کن و براي حمله بعدي آماده شو.");

            LockUnitPurchase = false;
            DOTween.To(() => temp, x => temp = x, 10, 0.2f).OnComplete(() =>
            {
                var pos = BuyButtonsManager.Instance.Buttons[0].transform.position;
                overlayMaskTransform.position = new Vector3(pos.x, pos.y, 0);
                overlayMaskTransform.localPosition += Vector3.back * overlayMaskTransform.localPosition.z;
                handTransform.position = BuyButtonsManager.Instance.Buttons[0].transform.position + Vector3.right * .5f +
                                         Vector3.down * .5f;
                overlayMaskTransform.DOScale(new Vector3(60f, 60f, 1), .5f);
                hand.SetActive(true);
            });

            // Five units matches the five tiles opened by LockStage3Tiles.
            _tutorialStageDoneChecker = () => GameManager.Instance.Players.Count == 5;
        }
        private void Stage11Finish()
        {
            LockEverything();
            LockStage3Tiles();
            HideDialogueBox();
            hand.SetActive(false);
            GameAnalytics.NewDesignEvent("Tutorial:Stage3:BuyCharacterToFillTiles");
            overlayMaskTransform.DOScale(0, .3f);


            
            
            _stageTimeCompleted = false;
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Unlocks the missions button and points the hand at it.
        /// </summary>
        private void Stage12()
        {
            DataManager.Instance.TutorialStage = 22;
            LockEverything();
            LockStage3Tiles();

            DataManager.Instance.Stage = 3;
            LockMissions = false;

            
            ShowDialogueBox("ماموریت تکمیل شده داري، هر روز با انجام ماموریت ها کلي جایزه میبري.\nروی دکمه ماموریت ها بزن و جایزه رو دریافت کن.");

            var pos = InGameGuiManager.Instance.MissionsButton.transform.position;

            overlayMaskTransform.position = pos;
            handTransform.position = pos + Vector3.right * .5f + Vector3.down * .5f;
            overlayMaskTransform.DOScale(50, .5f);

            hand.SetActive(true);

            // Also accepts an already claimed first mission. In that case Stage13's checker passes
            // on its first poll as well.
            _tutorialStageDoneChecker = () =>
            {
                if (InGameGuiManager.Instance.MissionsPanel.activeSelf)
                    return true;
                if (MissionManager.Instance.Missions[0].Claimed)
                    return true;
                return false;
            };
        }
        private void Stage12Finish()
        {
            LockEverything();
            LockStage3Tiles();


            HideDialogueBox();
            GameAnalytics.NewDesignEvent("Tutorial:Stage3:OpenMissions");
            overlayMaskTransform.DOScale(0, .3f);
            hand.SetActive(false);
            // Moves the lord 4 units right while the mission panel is open; Stage13Finish moves it
            // back by the same amount.
            lord.transform.position += Vector3.right * 4;
            _stageTimeCompleted = false;
            Task.Run(() =>
            {
                Thread.Sleep(400);
                _stageTimeCompleted = true;
            });
            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Highlights the first mission card as a wide 300×50 strip and places the hand on its
        /// claim button. It does not save TutorialStage, so a restart here resumes at saved index
        /// 22.
        /// </summary>
        private void Stage13()
        {
            LockEverything();
            LockStage3Tiles();

            DataManager.Instance.Stage = 3;


            overlayMaskTransform.DOScale(new Vector2(300, 50), .5f);
            overlayMaskTransform.position = firstMissionsCard.position + Vector3.down * 0.6f;
            hand.transform.position = firstMissionsCardAcquireButton.transform.position + Vector3.right * 1f +
                                      Vector3.down * .5f;

            hand.SetActive(true);
            // Done once the first mission reports it has been claimed.
            _tutorialStageDoneChecker = () => MissionManager.Instance.Missions[0].Claimed;
        }
        /// <summary>
        /// Opens tiles 0 to 9 and lowers the UI-button lock so the panel's close button works, then
        /// slides the mask and hand to that button over 0.5 s.
        /// </summary>
        private void Stage13Part2()
        {
            LockEverything();
            LockStage4Tiles();

            LockUiButtons = false;


            overlayMaskTransform.DOScale(50, .5f);

            var destination = missionPanelCloseButton.transform.position;

            var maskMoveTween = overlayMaskTransform.DOMove(destination, .5f);
            var handMoveTween = handTransform.DOMove(destination + Vector3.right * .5f + Vector3.down * .5f, .5f);

            // The tween handles are captured so the moves can be stopped if the panel closes
            // before they finish. Kill(false) stops them where they are without jumping to the
            // end.
            _tutorialStageDoneChecker = () =>
            {
                if (!InGameGuiManager.Instance.MissionsPanel.activeSelf)
                {
                    maskMoveTween.Kill(false);
                    handMoveTween.Kill(false);
                    return true;
                }
                return false;
            };

        }
        /// <summary>
        /// Undoes the lord offset from Stage12Finish and waits for the mask's 0.3 s shrink instead
        /// of a timed sleep.
        /// </summary>
        private void Stage13Finish()
        {
            LockEverything();
            LockStage4Tiles();

            hand.SetActive(false);
            GameAnalytics.NewDesignEvent("Tutorial:Stage3:CollectReward");
            // A local flag captured by both lambdas. Each Finish step gets its own, so an old
            // tween completing cannot end a later step.
            var done = false;

            lord.transform.position += Vector3.left * 4;
            overlayMaskTransform.DOScale(0, 0.3f).OnComplete(()=>done=true);
            _tutorialStageDoneChecker = () => done;
        }
        /// <summary>
        /// Offers tile 12 as the only purchasable tile and highlights it.
        /// </summary>
        private void Stage14()
        {
            DataManager.Instance.TutorialStage = 27;
            LockEverything();
            LockStage5Tiles();

            DataManager.Instance.Stage = 3;
            ShowDialogueBox("براي اینکه فضاي بیشتري داشته باشیم باید زمین هاي اطراف رو بخریم. روي این زمین بزن و بخرش.");

            _useAvailableTile = true;
            _availableTileToBuy = 12;
            LockTilePurchase = false;

            hand.SetActive(true);
            var pos = GameManager.Instance.Tiles[12].transform.position;

            handTransform.position = pos + Vector3.right * .5f + Vector3.down * .5f;
            overlayMaskTransform.position = pos;
            overlayMaskTransform.DOScale(70, .5f);
            var tile = GameManager.Instance.Tiles[12].GetComponent<TileManager>();
            // Done when the purchase confirmation panel opens, or when tile 12 is already
            // unlocked. In that case Stage14Part2 also completes on its first poll.
            _tutorialStageDoneChecker = () =>
            {
                if (InGameGuiManager.Instance.PurchaseButtonPanel.activeSelf)
                    return true;
                if (!tile.IsLock())
                    return true;
                return false;
            };
        }
        /// <summary>
        /// Hides the dialogue, moves the lord 4 right and slides the mask and hand onto the
        /// confirmation panel's purchase button.
        /// </summary>
        private void Stage14Part2()
        {
            LockEverything();
            LockStage5Tiles();
            HideDialogueBox();

            var pos = InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().PurchaseButton.transform.position;
            hand.SetActive(true);
            lord.transform.position += Vector3.right * 4;
            overlayMaskTransform.DOMove(pos, .5f);
            overlayMaskTransform.DOScale(new Vector2(110, 50), .5f);
            handTransform.DOMove(pos + Vector3.right * .5f + Vector3.down * .5f, .5f);

            var tile = GameManager.Instance.Tiles[12].GetComponent<TileManager>();
            // Waits for tile 12 itself to be unlocked, not for the panel to close.
            _tutorialStageDoneChecker = () => !tile.IsLock();
        }
        /// <summary>
        /// Returns the lord 4 left, pairing with Stage14Part2, and advances when the mask shrink
        /// completes.
        /// </summary>
        private void Stage14Finish()
        {
            LockEverything();
            LockStage5Tiles();

            var done = false;

            hand.SetActive(false);
            lord.transform.position += Vector3.left * 4;
            overlayMaskTransform.DOScale(0, 0.3f).OnComplete(()=>done=true);
            GameAnalytics.NewDesignEvent("Tutorial:Stage3:BuyTile");
            _tutorialStageDoneChecker = () =>  done;
        }
        /// <summary>
        /// Unlocks unit-card purchase and, after the 0.2 s timer, highlights the second buy button
        /// (Buttons[1]).
        /// </summary>
        private void Stage15()
        {
            DataManager.Instance.TutorialStage = 30;
            LockEverything();
            LockStage5Tiles();

            ShowDialogueBox("براي سریع تر شدن افزایش قدرت نظامي میتوني کوتوله هاي سطح بالاتر استخدام کني. دکمه خرید کوتوله سطح 2 رو آزاد کن.");

            LockUnitCardPurchase = false;
            DOTween.To(() => temp, x => temp = x, 0, 0.2f).OnComplete(() =>
            {
                var pos = BuyButtonsManager.Instance.Buttons[1].transform.position;
                overlayMaskTransform.position = new Vector3(pos.x, pos.y, 0);
                overlayMaskTransform.localPosition += Vector3.back * overlayMaskTransform.localPosition.z;
                handTransform.position = pos + Vector3.right * .5f +
                                         Vector3.down * .5f;
                overlayMaskTransform.DOScale(new Vector3(60f, 60f, 1), .5f);

                hand.SetActive(true);
            });
            // While the purchase panel is open this returns true, moving on to Stage15Part2. While
            // it is closed, it returns true only when Buttons[1] is already unlocked.
            _tutorialStageDoneChecker = () =>
                !InGameGuiManager.Instance.PurchaseButtonPanel.activeSelf ? !BuyButtonsManager.Instance.Buttons[1].Locked : true;
        }
        /// <summary>
        /// Same layout as Stage14Part2, targeting the confirmation for the second buy button.
        /// </summary>
        private void Stage15Part2()
        {
            LockEverything();
            LockStage5Tiles();
            HideDialogueBox();

            var pos = InGameGuiManager.Instance.PurchaseButtonPanel.GetComponent<PriceVisualizer>().PurchaseButton.transform.position;
            hand.SetActive(true);
            lord.transform.position += Vector3.right * 4;
            overlayMaskTransform.DOMove(pos, .5f);
            overlayMaskTransform.DOScale(new Vector2(110, 50), .5f);
            handTransform.DOMove(pos + Vector3.right * .5f + Vector3.down * .5f, .5f);

            _tutorialStageDoneChecker = () => !BuyButtonsManager.Instance.Buttons[1].Locked;
        }
        /// <summary>
        /// Returns the lord 4 left and advances after the mask shrink. The next index is Stage16.
        /// </summary>
        private void Stage15Finish()
        {
            LockEverything();
            LockStage5Tiles();
            var done = false;
            hand.SetActive(false);
            lord.transform.position += Vector3.left * 4;
            overlayMaskTransform.DOScale(0, 0.3f).OnComplete(()=>done=true);
            GameAnalytics.NewDesignEvent("Tutorial:Stage3:BuyButton");
            _tutorialStageDoneChecker = () => done;
        }
        /// <summary>
        /// Farewell line. It saves index 33 and completes through the proceed button, like Stage1.
        /// </summary>
        private void Stage16()
        {
            DataManager.Instance.TutorialStage = 33;
            LockEverything();
            LockStage5Tiles();

            _stageTimeCompleted = false;
            DataManager.Instance.Stage = 3;


            ShowDialogueBox("خب دیگه من میرم تو قلعم استرحت کنم.\nخودت بقیه کارارو انجام بده.\nخداحافظ.");
            ShowProceedButton("خدانگهدار قربان", () => _stageTimeCompleted = true);

            overlayMaskTransform.localScale = Vector3.zero;

            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
        /// <summary>
        /// Last step. It removes every tutorial visual and, after about 0.5 s, advances the index
        /// to 35, which equals the list count, so ProceedTutorialStage calls TutorialFinish.
        /// </summary>
        private void Stage16Finish()
        {
            LockEverything();
            LockStage5Tiles();
            _stageTimeCompleted = false;

            HideDialogueBox();
            hand.SetActive(false);
            lord.SetActive(false);
            overlay.DOFade(0, 0.3f);
            GameAnalytics.NewDesignEvent("Tutorial:Stage3:FinishTutorial");
            // Until this flag is set, every Lock flag set by LockEverything above stays raised.
            Task.Run(() =>
            {
                Thread.Sleep(500);
                _stageTimeCompleted = true;
            });

            _tutorialStageDoneChecker = () => _stageTimeCompleted;
        }
    }
}
