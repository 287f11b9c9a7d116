/*
 * Plays a looping tutorial hand gesture: fade in at a start point, grow slightly, switch to the
 * hold sprite, slide vertically, release, shrink, fade out, then restart. Show chains these
 * DOTween steps through completion callbacks. Hide sets a flag that stops the restart, and
 * ResetKillState must clear it before a later Show can loop again.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
    public class ControllableHand : MonoBehaviour
    {
        [SerializeField]
        private GameObject hand;

        [SerializeField]
        private RectTransform handTransform;

        [SerializeField]
        private Image handImage;

        [SerializeField]
        private Sprite releaseSprite;

        [SerializeField]
        private Sprite holdSprite;

        private TweenerCore<Color, Color, ColorOptions> handTween;

        /// <summary>
        /// Checked only when a full cycle ends, so it stays true after Hide until ResetKillState
        /// runs.
        /// </summary>
        private bool _killed = false;

        public void ResetKillState()
        {
            _killed = false;
        }
        
        public void Show(Vector2 startPos, Vector2 endPos)
        {
            hand.SetActive(true);
            // Keeps the existing z so only the screen position changes.
            handTransform.position = new Vector3(startPos.x, startPos.y, handTransform.position.z);
            handImage.sprite = releaseSprite;

            handImage.color = new Color(1, 1, 1, 0);
            handTween = handImage.DOFade(1, 0.5f).OnComplete(() =>
            {
                handTransform.DOScale(1.05f, 0.3f).OnComplete(() =>
                {
                    handImage.sprite = holdSprite;

                    // Only y is animated, so the hand stays at startPos.x.
                    handTransform.DOMoveY(endPos.y, 1.5f).SetDelay(0.5f).OnComplete(() =>
                    {
                        handImage.sprite = releaseSprite;

                        handTransform.DOScale(1f, 0.3f).OnComplete(() =>
                        {
                            handImage.DOFade(0, 0.5f).OnComplete(() =>
                            {
                                // Restarts the cycle with the same points unless Hide ran
                                // meanwhile.
                                if (!_killed)
                                {
                                    Show(startPos, endPos);
                                }
                            });
                        });
                    });
                });
            });
        }

        public void Hide()
        {
            _killed = true;
            handTween.Kill();
            hand.SetActive(false);
        }
    }
}
