/*
 * Keeps one power-up chosen for the session and the flag that shows it is active. Other code calls
 * ChoosePowerUp, then ActivatePowerUp, then DeActivePowerUp. The chosen index is kept in
 * PlayerPrefs under "SPU", so the same power-up is offered until one is activated. Most power-ups
 * only set a flag that other systems read; half-price units also toggle discounts on
 * BuyButtonsManager, and Get3Gem instead pays out three animated gems at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using MonoBehaviourSingleton.Utilities;
using UI;
using UnityEngine;

public class PowerUpManager : MonoBehaviour
{
   /// <summary>
   /// Set by the first instance to run Awake; later duplicates destroy their own GameObject.
   /// </summary>
   public static PowerUpManager Instance;
   
   public enum PowerUpType
   {
      StrongPlayers,
      WeakEnemies,
      DoubleCoinDrop,
      HalfPriceUnits,
      DoublePlayerHp,
      HalfEnemyHp,
      Get3Gem
   }
   
   private PowerUpType _activePowerUp;
   /// <summary>
   /// True between ActivatePowerUp and DeActivePowerUp. It is never set for Get3Gem, which pays out
   /// immediately.
   /// </summary>
   private bool _isActive;
   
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
   
   public PowerUpType ActivePowerUp => _activePowerUp;

   public bool IsActive => _isActive;

   /// <summary>
   /// Reuses the stored index if one exists; otherwise it picks one with Random.Range(0, 7), which
   /// returns 0 to 6. The switch does not follow declaration order: index 4 gives Get3Gem, and 5
   /// and 6 give DoublePlayerHp and HalfEnemyHp.
   /// </summary>
   public void ChoosePowerUp()
   {
      int r = PlayerPrefs.HasKey("SPU") ? PlayerPrefs.GetInt("SPU") : Random.Range(0, 7);
      PlayerPrefs.SetInt("SPU", r);

      switch (r)
      {
         case 0 : 
            _activePowerUp = PowerUpType.StrongPlayers;
            break;
         case 1 : 
            _activePowerUp = PowerUpType.WeakEnemies;
            break;
         case 2 : 
            _activePowerUp = PowerUpType.DoubleCoinDrop;
            break;
         case 3 : 
            _activePowerUp = PowerUpType.HalfPriceUnits;
            break;
         case 4 : 
            _activePowerUp = PowerUpType.Get3Gem;
            break;
         case 5 : 
            _activePowerUp = PowerUpType.DoublePlayerHp;
            break;
         case 6 : 
            _activePowerUp = PowerUpType.HalfEnemyHp;
            break;
         default:
            _activePowerUp = PowerUpType.Get3Gem;
            break;
      }
   }

   public void ActivatePowerUp()
   {
      if (_activePowerUp != PowerUpType.Get3Gem)
      {
         _isActive = true;
         
         if (_activePowerUp == PowerUpType.HalfPriceUnits)
         {
            BuyButtonsManager.Instance.ActiveDiscount();
         }
      }
      else
      {
         StartCoroutine(GenerateReward());
      }
      // Stores a fresh random index after activation, so the next ChoosePowerUp offers a newly
      // drawn power-up.
      PlayerPrefs.SetInt("SPU", Random.Range(0, 7));
   }

   public void DeActivePowerUp()
   {
      _isActive = false;

      if (_activePowerUp == PowerUpType.HalfPriceUnits)
      {
         BuyButtonsManager.Instance.DeactiveDiscount();
      }
   }
   
   /// <summary>
   /// Spawns three gems, 0.1 seconds apart, one unit below the ad button with up to 0.6 units of
   /// random offset on each axis. Each gem then drifts down 0.3 units over 30 frames and is
   /// collected through HardCurrency.
   /// </summary>
   private IEnumerator GenerateReward()
   {
      int remaining = 3;
      while (remaining > 0)
      {
         remaining--;
                    
         GameObject gem = Instantiate(GameConstants.Instance.Gem, InGameGuiManager.Instance.AdButton.GetComponent<RectTransform>().transform.position + Vector3.down +
                                                       Vector3.right * Random.Range(-0.6f, 0.6f) +
                                                       Vector3.up * Random.Range(-0.6f, 0.6f), Quaternion.identity);      
                    
         StartCoroutine(HandleCurrency(gem));
                    
         yield return new WaitForSeconds(0.1f);
      }
   }

   private IEnumerator HandleCurrency(GameObject obj)
   {
      for (int i = 0; i < 30; i++)
      {
         obj.transform.position += Vector3.down * 0.01f;
         yield return new WaitForEndOfFrame();
      }
      obj.GetComponent<HardCurrency>().Collect();
   }
}
