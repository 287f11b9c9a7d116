/*
 * Redeems a gift code typed into an input field. ServerManager.SetCode is called with a success
 * callback and three failure callbacks, and each failure callback shows its own popup through
 * GameManager's shared lastErrorMessage slot. On success, the reward is spawned as coin or gem
 * objects that drift down briefly and are then collected. The submitted flag blocks new
 * submissions until one of the callbacks clears it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GiftCodeManager : MonoBehaviour
{
    [SerializeField] private InputField inputField;

    [SerializeField] private GameObject spawnPos;
    /// <summary>
    /// Set while a request is pending. Each of the four callbacks clears it, so a reply that never
    /// arrives leaves Submit blocked.
    /// </summary>
    private bool submitted = false;

    public void Submit()
    {
        if (submitted) return;
        submitted = true;
        ServerManager.Instance.SetCode(inputField.text, (gift) =>
        {
            // On success, the reward starts spawning at spawnPos and the input field is cleared
            // for the next code.
            StartCoroutine(GenerateReward(spawnPos.transform.position, gift.Currency, gift.Amount));
            inputField.text = "";
            submitted = false;
        }, () =>
        {
            // The second callback shows the UsedCode popup, the third WrongCode and the fourth
            // ErrorOccured. Each first destroys whatever popup is currently shown.
            if (GameManager.Instance.lastErrorMessage != null)
            {
                Destroy(GameManager.Instance.lastErrorMessage);
            }
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.UsedCode, InGameGuiManager.Instance.Canvas.transform);
            submitted = false;

        }, () =>
        {
            if (GameManager.Instance.lastErrorMessage != null)
            {
                Destroy(GameManager.Instance.lastErrorMessage);
            }
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.WrongCode, InGameGuiManager.Instance.Canvas.transform);
            submitted = false;
        }, () =>
        {
            if (GameManager.Instance.lastErrorMessage != null)
            {
                Destroy(GameManager.Instance.lastErrorMessage);
            }
            GameManager.Instance.lastErrorMessage = Instantiate(GameConstants.Instance.ErrorOccured, InGameGuiManager.Instance.Canvas.transform);
            submitted = false;
        });
    }

    private IEnumerator GenerateReward(Vector3 startPos, ServerManager.CurrencyType currency, int amount)
    {
        var remaining = amount;
        // Coins are split into drops of about a tenth of the amount each, at least 1. With 25,
        // 13 drops are spawned: 12 worth 2 and the last worth what is left, 1.
        var value = Mathf.Max(1, amount / 10);
        switch (currency)
        {
            case ServerManager.CurrencyType.Coin:
                while (remaining > 0)
                {
                    remaining -= value;
                    var obj = Instantiate(GameConstants.Instance.UiCoin,
                        startPos + Vector3.right * Random.Range(-0.6f, 0.6f) +
                        Vector3.up * Random.Range(-0.6f, 0.6f), Quaternion.identity);
                    obj.GetComponent<UICurrency>().value = remaining < 0 ? value + remaining : value;
                    StartCoroutine(HandleCurrency(obj, currency));
                    yield return new WaitForSeconds(0.1f);
                }

                break;
            case ServerManager.CurrencyType.Gem:
                // Gems are not split: a single gem carries the whole amount.
                var gem =
                    Instantiate(GameConstants.Instance.Gem,
                        startPos + Vector3.right * Random.Range(-0.6f, 0.6f) +
                        Vector3.up * Random.Range(-0.6f, 0.6f), Quaternion.identity);
                gem.GetComponent<HardCurrency>().Value = remaining;
                StartCoroutine(HandleCurrency(gem, currency));
                yield return new WaitForSeconds(0.1f);
                break;
        }
    }

    /// <summary>
    /// Moves the object down 0.01 per frame for 30 frames, 0.3 units in all, then collects it
    /// according to its currency.
    /// </summary>
    private IEnumerator HandleCurrency(GameObject obj, ServerManager.CurrencyType currency)
    {
        for (var i = 0; i < 30; i++)
        {
            obj.transform.position += Vector3.down * 0.01f;
            yield return new WaitForEndOfFrame();
        }

        switch (currency)
        {
            case ServerManager.CurrencyType.Coin:
                obj.GetComponent<UICurrency>().Collect(false);
                break;
            case ServerManager.CurrencyType.Gem:
                obj.GetComponent<HardCurrency>().Collect();
                break;
        }
    }
}
