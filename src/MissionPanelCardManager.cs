/*
 * Drives one mission card: it shows progress toward a serialized target on a slider and label, and
 * reports to MissionManager whether the target is reached. When the player claims the card, it
 * greys the card out and passes the claim on to MissionManager.Claim.
 */
using MonoBehaviourSingleton.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UPersian.Utils;
using Slider = UnityEngine.UI.Slider;

public class MissionPanelCardManager : MonoBehaviour
{
    [SerializeField]
    private GameObject slider;
    [SerializeField]
    private GameObject fill;
    [SerializeField]
    private GameObject sliderText;
    /// <summary>
    /// Target for this card, set in the Inspector. MissionManager relies on it to decide when a
    /// mission is Done.
    /// </summary>
    [SerializeField]
    private int totalCount;
    /// <summary>
    /// Tells MissionManager.Claim which mission this card stands for, so it must match the card
    /// slot InGameGuiManager maps it to.
    /// </summary>
    [SerializeField]
    private MissionManager.MissionType missionType;
    
    private int _value;
    private bool _claimed;

    public GameObject Slider => slider;

    /// <summary>
    /// Returns whether the mission counts as complete. A claimed card shows the finished state and
    /// returns true without storing value. Otherwise the slider shows the fraction, for example 3
    /// of 10 gives 0.3 and the label "3/10", and values at or over totalCount fill the bar and show
    /// the claim label.
    /// </summary>
    public bool SetValue(int value, bool claimed)
    {
        if (claimed)
        {
            _claimed = true;
            slider.GetComponent<Slider>().value = 1;
            fill.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f);
            // RtlFix prepares the label for right-to-left display, and the larger font size marks
            // the claimed state.
            sliderText.GetComponent<Text>().text = UPersianUtils.RtlFix("دریافت شد");
            sliderText.GetComponent<Text>().fontSize = 250;
            return true;
        }
        
        _value = value;
        if (value >= totalCount)
        {
            slider.GetComponent<Slider>().value = 1;
            sliderText.GetComponent<Text>().text = UPersianUtils.RtlFix("دریافت");
            return true;
        }
        
        slider.GetComponent<Slider>().value = (float)value / totalCount;
        sliderText.GetComponent<Text>().text = $"{value}/{totalCount}";
        return false;
    }

    public void Claim()
    {
        // Ignores the tap when the stored progress has not reached the target or the card was
        // already claimed, so each reward is paid at most once per card instance.
        if (_value < totalCount || _claimed)
        {
            return;
        }
        
        fill.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f);
        sliderText.GetComponent<Text>().text = UPersianUtils.RtlFix("دریافت شد");
        sliderText.GetComponent<Text>().fontSize = 250;
        
        MissionManager.Instance.Claim(missionType);
        _claimed = true;
    }
    
}
