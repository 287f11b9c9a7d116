/*
 * Drives one enemy: each physics step it walks left unless stopped, then probes a box in front of
 * it for a living player unit and switches between Moving and Attacking. Other code damages it
 * through Hit and freezes it through Stun. When Hit first brings health to zero, Died marks it
 * dead, plays the death animation and reports the kill. It then spawns coin pickups worth its
 * reward, moves itself from the GameManager enemy list to the coin list, and removes the object a
 * second later. Start must run before any Animator-driven call, since it fetches the Animator.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class EnemyBase : MonoBehaviour
{
    protected Animator animator;
    /// <summary>
    /// Moving is the only state in which FixedUpdate calls Move. Dead is set by Died and then
    /// stays, because FixedUpdate stops recomputing state once _dead is true.
    /// </summary>
    public enum Status
    {
        Moving,
        Attacking,
        Dead
    }

    public Status state;
     
    [SerializeField]
    protected float movementSpeed = 1.5f;

    /// <summary>
    /// The inspector limits this to 1–1000, but Died has a matching coin prefab only for 1, 2, 5,
    /// 10, 20, 50, 100, 200, 500 and 1000.
    /// </summary>
    [Range(1, 1000)]
    [SerializeField] 
    private int reward = 1;
    
    [SerializeField]
    private GameConstants.EnemyTypes type;
    
    [SerializeField]
    private int level = 1;

    public int Reward
    {
        get => reward;
        set => reward = value;
    }

    public int Level
    {
        get => level;
        // Values from 1 to 10 are kept and anything else resets to 1. For example, 7 stays 7,
        // while 0 or 11 both become 1.
        set => level = (value <= 10 && value > 0) ? value : 1;
    }



    [SerializeField] 
    private float baseHealth = 10;

    /// <summary>
    /// Start overwrites this initial value with baseHealth, so the 10 only matters before Start
    /// runs.
    /// </summary>
    private float _health = 10f;

    public float BaseHealth
    {
        get => baseHealth;
        set => baseHealth = value;
    }

    public float Health
    {
        get => _health;
        // Clamps only from above. With baseHealth 10, setting 15 stores 10, while setting -3
        // stores -3 unchanged.
        set => _health = (value <= baseHealth) ? value : baseHealth;
    }

    private bool _dead = false;

    /// <summary>
    /// Looks for player units in a box centred 0.4 units above the enemy, attackRange wide and 0.5
    /// tall, unrotated, on GameConstants' playerLayer. On success it caches the hit as _target and
    /// _targetClass for attack code.
    /// </summary>
    protected bool CheckCollisionWithPlayers()
    {
       
        
        Collider2D[] hits = null;
        try
        {
            hits = Physics2D.OverlapBoxAll(
                transform.position + Vector3.up * 0.4f,
                new Vector2(attackRange, 0.5f),
                0,
                GameConstants.Instance.playerLayer
            );
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

       
        // Only the first collider returned is examined, and it is expected to carry a UnitBase. If
        // that first unit is Dead the result is false, even when other units overlap the box.
        if (hits.Length != 0 && hits[0].gameObject.GetComponent<UnitBase>().state != UnitBase.Status.Dead)
        {
            _target = hits[0].gameObject;
            _targetClass = _target.GetComponent<UnitBase>();

            return true;
        }

        return false;
    }

    public bool Dead => _dead;

    [SerializeField]
    protected float attackPower;
    
    public float AttackPower
    {
        get => attackPower;
        set => attackPower = value;
    }

    [SerializeField]
    protected float attackSpeed = 0.7f;

    public float AttackSpeed => attackSpeed;

    /// <summary>
    /// Written only by CheckCollisionWithPlayers and kept after contact is lost, so it may still
    /// point at the last unit seen.
    /// </summary>
    protected GameObject _target;
    
    protected UnitBase _targetClass;
    
    [SerializeField]
    private float attackRange;

    /// <summary>
    /// Requires an Animator and a SortingGroup on the same object.
    /// </summary>
    private void Start()
    {
        _health = baseHealth;
        state = Status.Moving;
        animator = GetComponent<Animator>();
        // Integer Random.Range excludes its maximum, so the order is 10–34, giving overlapping
        // enemies a random draw order.
        GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = UnityEngine.Random.Range(10, 35);

    }


    /// <summary>
    /// Move uses the state left by the previous step, and only then is state recomputed. An enemy
    /// that reaches a player therefore moves one more step before stopping.
    /// </summary>
    private void FixedUpdate()
    {
        if (state == Status.Moving)
        {
            Move();
        }

        if (!_dead)
        {
            state = CheckCollisionWithPlayers() ? Status.Attacking : Status.Moving;
        }
    }



    /// <summary>
    /// While true, Move does nothing, but FixedUpdate still switches the state, so a stunned enemy
    /// can still become Attacking.
    /// </summary>
    public bool stun = false;
    
    /// <summary>
    /// These helpers set Animator bool parameters by name, so the strings must match the parameters
    /// in the enemy's Animator Controller.
    /// </summary>
    public void Walk()
    {
        animator.SetBool("Walk",true);
    }

    private void DeActiveWalk()
    {
        animator.SetBool("Walk",false);

    }

    protected void ActiveAttack()
    {
        animator.SetBool("Attack", true);
    }

    protected void DeactiveAttack()
    {
        animator.SetBool("Attack", false);
    }

    protected void Die()
    {
        animator.SetBool("Dead",true);

    }


    /// <summary>
    /// Draws the same box CheckCollisionWithPlayers tests, so the two must be changed together.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position + Vector3.up * 0.4f, new Vector2(attackRange, 0.5f));
    }

    /// <summary>
    /// Subtracts damage without the Health cap and plays blood on every hit; death runs once.
    /// </summary>
    public void Hit(float damage)
    {
        _health -= damage;
        // The blood effect is placed one unit up and 0.3 units left of the enemy.
        Instantiate(GameConstants.Instance.EnemyBloodParticle).transform.position =
            transform.position + Vector3.up + Vector3.left * 0.3f;
        // Later hits after death still reduce health and go below zero, but Died and the sound
        // fire only for the first.
        if (_health <= 0 && !_dead)
        {
            _dead = true;
            SFXManager.Instance.EnemyDie();
            Died();
        }
    }

    /// <summary>
    /// Each call starts its own timer, and the first timer to end clears stun. For example, Stun(3)
    /// followed one second later by Stun(0.5) unfreezes the enemy after 1.5 seconds.
    /// </summary>
    public void Stun(float duration)
    {
        stun = true;
        animator.SetBool("Stun",true);

        StartCoroutine(StunDuration(duration));
    }
    

    private System.Collections.IEnumerator StunDuration(float duration)
    {
        yield return new WaitForSeconds(duration);
        stun = false;
        animator.SetBool("Stun",false);

    }
    
    private void Move()
    {
        if (_dead) return;
        if (stun) return;
        // Called from FixedUpdate, where Time.deltaTime is the fixed step. At speed 1.5 and a 0.02
        // s step, the enemy moves 0.03 units per step.
        transform.position += movementSpeed * Time.deltaTime * Vector3.left;
    }

    /// <summary>
    /// Reached only through Hit's first lethal blow.
    /// </summary>
    private void Died()
    {
        state = Status.Dead;
        _dead = true;
        Die();

        MissionManager.Instance.KilledEnemy();
        // With the DoubleCoinDrop power-up active, two coins of the same value spawn; otherwise
        // one coin spawns.
        if (PowerUpManager.Instance.IsActive &&
            PowerUpManager.Instance.ActivePowerUp == PowerUpManager.PowerUpType.DoubleCoinDrop)
        {
            GameObject insCoin,insCoin2;
            // Each coin is offset 10 units along -z and a random amount up to 0.3 either way on x,
            // so doubled coins rarely overlap exactly. For example, a reward of 50 with the
            // power-up gives two Coin50 objects.
            switch (reward)
            {
                case 1:
                    insCoin = Instantiate(GameConstants.Instance.Coin1, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin1, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 2:
                    insCoin = Instantiate(GameConstants.Instance.Coin2,
                        transform.position + Vector3.back * 10 + Vector3.right * Random.Range(-0.3f, 0.3f),
                        Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin2,
                        transform.position + Vector3.back * 10 + Vector3.right * Random.Range(-0.3f, 0.3f),
                        Quaternion.identity);
                    break;

                case 5:
                    insCoin = Instantiate(GameConstants.Instance.Coin5, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin5, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
               
                    break;

                case 10:
                    insCoin = Instantiate(GameConstants.Instance.Coin10, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin10, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 20:
                    insCoin = Instantiate(GameConstants.Instance.Coin20, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin20, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 50:
                    insCoin = Instantiate(GameConstants.Instance.Coin50, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin50, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 100:
                    insCoin = Instantiate(GameConstants.Instance.Coin100, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin100, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 200:
                    insCoin = Instantiate(GameConstants.Instance.Coin200, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin200, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 500:
                    insCoin = Instantiate(GameConstants.Instance.Coin500, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin500, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 1000:
                    insCoin = Instantiate(GameConstants.Instance.Coin1000, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin1000, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                // Any reward without its own case, such as 3 or 7, yields a Coin1.
                default:
                    insCoin = Instantiate(GameConstants.Instance.Coin1, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    insCoin2 = Instantiate(GameConstants.Instance.Coin1, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;
            }

            // The enemy leaves GameManager's enemy list in the same step its coins join the coin
            // list.
            GameManager.Instance.Enemies.Remove(gameObject);
            GameManager.Instance.Coins.Add(insCoin);
            GameManager.Instance.Coins.Add(insCoin2);
        }
        else
        {
            GameObject insCoin;
            switch (reward)
            {
                case 1:
                    insCoin = Instantiate(GameConstants.Instance.Coin1, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 2:
                    insCoin = Instantiate(GameConstants.Instance.Coin2, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 5:
                    insCoin = Instantiate(GameConstants.Instance.Coin5, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 10:
                    insCoin = Instantiate(GameConstants.Instance.Coin10, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 20:
                    insCoin = Instantiate(GameConstants.Instance.Coin20, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 50:
                    insCoin = Instantiate(GameConstants.Instance.Coin50, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 100:
                    insCoin = Instantiate(GameConstants.Instance.Coin100, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 200:
                    insCoin = Instantiate(GameConstants.Instance.Coin200, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 500:
                    insCoin = Instantiate(GameConstants.Instance.Coin500, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                case 1000:
                    insCoin = Instantiate(GameConstants.Instance.Coin1000, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;

                default:
                    insCoin = Instantiate(GameConstants.Instance.Coin1, transform.position+Vector3.back * 10 + Vector3.right * Random.Range(-0.3f,0.3f), Quaternion.identity);
                    break;
            }

            GameManager.Instance.Enemies.Remove(gameObject);
            GameManager.Instance.Coins.Add(insCoin);
        }
        // The one-second delay leaves the object, playing its Dead animation, in the scene before
        // Unity removes it.
        Destroy(gameObject,1);
    }
    }
