/*
 * When it starts, applies the stored music volume to this object's AudioSource and moves the
 * settings slider to the same value.
 */
using MonoBehaviourSingleton.Utilities;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class MusicHandler : MonoBehaviour
{
    private void Start()
    {
        gameObject.GetComponent<AudioSource>().volume = DataManager.Instance.MusicValue;
        InGameGuiManager.Instance.MusicSlider.GetComponent<Slider>().value = DataManager.Instance.MusicValue;
    }


    private void Update()
    {
    }
}
