/*
 * A gem pickup that flies to the gem counter over one second, then adds its value to the player's
 * gems, logs an analytics resource event and destroys itself.
 */
using DG.Tweening;
using GameAnalyticsSDK;
using UnityEngine;

public class HardCurrency : MonoBehaviour
{
    /// <summary>
    /// Defaults to 1, so a gem created without setting Value is worth one gem.
    /// </summary>
    private int _value = 1;

    public int Value
    {
        get => _value;
        set => _value = value;
    }

    public void Collect()
    {
            transform.DOMove(GameConstants.Instance.GemPlace.transform.position, 1).OnComplete(
                () =>
                {
                    // The gem total changes only when the tween finishes, so an object destroyed
                    // mid-flight adds nothing.
                    DataManager.Instance.Gem += _value;
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", _value, "GemPickup", "GemPickup");
                    Destroy(this.gameObject);
                });
    }
}
