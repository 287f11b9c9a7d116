/*
 * A pickup coin: tapping it plays a sound chosen by value and flies it to the coin counter, where
 * it credits DataManager.Coin, logs a GameAnalytics source event and leaves
 * GameManager.Instance.Coins before being destroyed. On spawn it starts two timers, one that pulls
 * it left if it spawned out of view or right of the RightBound, and one that removes it after ten
 * seconds unless collected or stopped by DontDestroy.
 */
using DG.Tweening;
using System.Collections;
using GameAnalyticsSDK;

using UnityEngine;

public class SoftCurrency : MonoBehaviour
{
    [SerializeField] private int value = 1;
    private bool _collect = false;
    public bool Collected { get { return _collect; } set { _collect = value; } }
    /// <summary>
    /// False during WaitUntilCollectPermission's delay, so taps are ignored.
    /// </summary>
    private bool _allowCollect = true;
    // Use this for initialization
    void Start()
    {

        // Started by name so DontDestroy can stop the timeout with StopCoroutine by the same
        // string.
        StartCoroutine("MoveIfOutOfScene");
        StartCoroutine("DestroyIfNotCollected");
    }

    public void WaitUntilCollectPermission(float t = 1f)
    {
        _allowCollect = false;
        StartCoroutine(CollectPermissionTimer(t));
    }

    private IEnumerator CollectPermissionTimer(float t)
    {
        yield return new WaitForSeconds(t);
        _allowCollect = true;
    }

    private void OnMouseDown()
    {
        print("on mouse down");
        if (_collect)
        {
            return;
        }

        if (!_allowCollect)
            return;

        _collect = true;
        // Below 20 plays the coin sound, 20 or more the money sound.
        if (value < 20)
        {
            SFXManager.Instance.CoinPickup();
        }
        else { SFXManager.Instance.MoneyPickup(); }
        Collect();
    }

    public void Collect(bool bought = false)
    {
        transform.DOMove(GameConstants.Instance.CoinPlace.transform.position, 1).OnComplete(() =>
        {
            // Coins are credited only once the one-second flight ends.
            DataManager.Instance.Coin += value;

            if (bought)
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Coin", value, "Coin200", "Buy200Coin ");
            else
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Coin", value, "CoinPickup", "Coin" + value + "Pickup");

            GameManager.Instance.Coins.Remove(gameObject);
            Destroy(gameObject);
        });
    }

    private IEnumerator DestroyIfNotCollected()
    {

        yield return new WaitForSeconds(10);

        if (!_collect)
        {
            GameManager.Instance.Coins.Remove(gameObject);
            Destroy(gameObject);
        }
    }

    public void DontDestroy()
    {
        StopCoroutine("DestroyIfNotCollected");
    }

    private IEnumerator MoveIfOutOfScene()
    {
        yield return new WaitForSeconds(0.1f);
        RightBound right = FindObjectOfType<RightBound>();
        // Runs once after 0.1 s: an invisible coin moves 3 units left, then one still right of the
        // bound moves another 1.5.
        if (!GetComponent<Renderer>().isVisible)
        {

            transform.position += Vector3.left * 3;
        }

        if (transform.position.x > right.xPos)
        {
            transform.position += Vector3.left * 1.5f;
        }
    }
}
