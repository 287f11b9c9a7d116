/*
 * A UI coin that, when Collect runs, flies to the coin counter, then credits value to
 * DataManager.Coin, logs a CoinShop or mission pickup event, and destroys itself.
 */
using DG.Tweening;

using UnityEngine;

public class UICurrency : MonoBehaviour
{
    public int value;

    public void Collect(bool bought = false)
    {
        transform.DOMove(GameConstants.Instance.CoinPlace.transform.position, 1).OnComplete(() =>
        {
            DataManager.Instance.Coin += value;


            if (bought)
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coin", value, "CoinShop", "Coin" + value + "Shop");
            else
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coin", value, "CoinPickup", "Coin" + value + "Mission");



            Destroy(gameObject);
        });
    }
}
