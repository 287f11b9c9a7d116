/*
 * Swaps the ad button's sprite between its available and unavailable looks, and grows or shrinks
 * the holder that shows the countdown text, which other code fills through AdTimer.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AdButtonManager : MonoBehaviourSingleton<AdButtonManager>
{
    [SerializeField] private Text adStatus;

    [SerializeField] private UPersian.Components.RtlText adTimer;

    [SerializeField] private Sprite available;

    [SerializeField] private Sprite unAvailable;

    [SerializeField] private GameObject holder;

    public GameObject adTimeTextHolder;

    public Text AdStatus
    {
        get => adStatus;
    }

    public UPersian.Components.RtlText AdTimer
    {
        get => adTimer;
    }

    public void Available()
    {
        GetComponent<Image>().sprite = available;
    }

    public void UnAvailable()
    {
        GetComponent<Image>().sprite = unAvailable;
    }

    public void ShowTimer()
    {
        StartCoroutine(Expand());
    }

    public void HideTimer()
    {
        StartCoroutine(Shrink());
    }

    private IEnumerator Expand()
    {
        // Grows the holder from 95 to 165 high over 0.3 seconds. The timer text appears only once
        // the tween completes, so it never shows in a half-sized box.
        holder.GetComponent<RectTransform>().DOSizeDelta(new Vector2(210f, 165f), .3f).OnComplete(() => adTimeTextHolder.SetActive(true));
        yield return null;
    }
    
    private IEnumerator Shrink()
    {
        // The text is cleared and hidden before the holder shrinks back to 95.
        AdTimer.text = "";
        adTimeTextHolder.SetActive(false);
        holder.GetComponent<RectTransform>().DOSizeDelta(new Vector2(210f, 95f), .3f);
        yield return null;
    }
}
