/*
 * Plays the game's sound effects and keeps the effects volume and mute setting. One persistent
 * instance holds a list of sound prefabs per event; each play method makes a copy of a random
 * prefab from its list under sfxHolder. Start restores the saved volume and mute state from
 * PlayerPrefs and brings the settings slider and switch button into line with them. Volume goes to
 * the "SFXVol" mixer parameter in decibels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SFXManager : MonoBehaviour
{
    public static SFXManager Instance;
    [SerializeField] private AudioMixer audioMixer;
    [SerializeField] private GameObject sfxHolder;
    [SerializeField] private List<GameObject> spawnSound;
    [SerializeField] private List<GameObject> weaponThrowSound;
    [SerializeField] private List<GameObject> weaponHitSound;
    [SerializeField] private List<GameObject> swordHitSound;
    [SerializeField] private List<GameObject> victorySound;
    [SerializeField] private List<GameObject> defeatSound;
    [SerializeField] private List<GameObject> coinPickupSound;
    [SerializeField] private List<GameObject> moneySound;
    [SerializeField] private List<GameObject> purchaseSound;
    [SerializeField] private List<GameObject> mergeSound;
    [SerializeField] private List<GameObject> enemyDieSound;
    [SerializeField] private List<GameObject> unitDieSound;
    /// <summary>
    /// Gates SetVolume; setting Mute from outside changes only this flag, not the mixer level.
    /// </summary>
    private bool _mute;

    public bool Mute { get { return _mute; } set { _mute = value; } }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // A missing key counts as sound on (1) and full volume (1).
        var sfx = PlayerPrefs.HasKey("sfx") ? PlayerPrefs.GetInt("sfx") : 1;
        var vol = PlayerPrefs.HasKey("sfxVolume") ? PlayerPrefs.GetFloat("sfxVolume") : 1f;
        // Runs while _mute is still false, so the saved volume reaches the mixer before any mute
        // below overrides it.
        SetVolume(vol);
        InGameGuiManager.Instance.SfxSlider.GetComponent<Slider>().value = vol;
        if (sfx != 1)
        {
            _mute = true;
            // Muting sets the mixer to Log10(0.0001) * 20 = -80 dB instead of changing the saved
            // volume.
            audioMixer.SetFloat("SFXVol", Mathf.Log10(0.0001f) * 20);
            InGameGuiManager.Instance.SfxSwitchButton.GetComponent<Image>().color = Color.black;
        }
        else
        {
            _mute = false;
        }
    }

    /// <summary>
    /// Turns a linear slider level into decibels, e.g. 1 gives 0 dB and 0.1 gives -20 dB, and saves
    /// it; while muted, the mixer and the saved value are both left as they are.
    /// </summary>
    public void SetVolume(float level)
    {
        if (!_mute)
        {
            audioMixer.SetFloat("SFXVol", Mathf.Log10(level) * 20);
            PlayerPrefs.SetFloat("sfxVolume", level);
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so the index runs from 0 to Count-1;
    /// each list needs at least one prefab for its method to play.
    /// </summary>
    public void Spawn()
    {
        Instantiate(spawnSound[Random.Range(0, spawnSound.Count)], sfxHolder.transform);
    }

    public void WeaponThrow()
    {
        Instantiate(weaponThrowSound[Random.Range(0, weaponThrowSound.Count)], sfxHolder.transform);
    }

    public void WeaponHit()
    {
        Instantiate(weaponHitSound[Random.Range(0, weaponHitSound.Count)], sfxHolder.transform);
    }

    public void SwordHit()
    {
        Instantiate(swordHitSound[Random.Range(0, swordHitSound.Count)], sfxHolder.transform);
    }

    public void Victory()
    {
        Instantiate(victorySound[Random.Range(0, victorySound.Count)], sfxHolder.transform);
    }

    public void Defeat()
    {
        Instantiate(defeatSound[Random.Range(0, defeatSound.Count)], sfxHolder.transform);
    }

    public void CoinPickup()
    {
        Instantiate(coinPickupSound[Random.Range(0, coinPickupSound.Count)], sfxHolder.transform);
    }

    public void MoneyPickup()
    {
        Instantiate(moneySound[Random.Range(0, moneySound.Count)], sfxHolder.transform);
    }

    public void PurchaseSuccessful()
    {
        Instantiate(purchaseSound[Random.Range(0, purchaseSound.Count)], sfxHolder.transform);
    }

    public void Merge()
    {
        Instantiate(mergeSound[Random.Range(0, mergeSound.Count)], sfxHolder.transform);
    }

    public void EnemyDie()
    {
        Instantiate(enemyDieSound[Random.Range(0, enemyDieSound.Count)], sfxHolder.transform);
    }

    public void UnitDie()
    {
        Instantiate(unitDieSound[Random.Range(0, unitDieSound.Count)], sfxHolder.transform);
    }
}
