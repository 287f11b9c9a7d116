/*
 * An enemy that walks left each physics step and attacks whatever CheckCollisionWithPlayers
 * reports it touching, halving its damage under two power-ups.
 */
using UnityEngine;

public class SwordsMan : EnemyBase
{
    private bool _attacking = false;
    /// <summary>
    /// Acts on the state left by the previous step, then recomputes it; while stunned nothing runs,
    /// and a dead enemy neither moves, attacks nor changes state.
    /// </summary>
    void FixedUpdate()
    {
        if (stun)
        {
            return;
        }

        if (state == Status.Moving)
        {
            Move();
        }
        else if (state != Status.Dead)
        {
            Raid();
        }

        if (CheckCollisionWithPlayers() && state != Status.Dead)
        {
            state = Status.Attacking;
        }
        else if (state != Status.Dead)
        {
            state = Status.Moving;
        }
    }



    void Move()
    {
        transform.position += movementSpeed * Time.deltaTime * Vector3.left;
    }

    void Raid()
    {
        ActiveAttack();
    }

    public void AttackAnim()
    {
        _attacking = true;
        SFXManager.Instance.SwordHit();
        if (PowerUpManager.Instance.IsActive)
        {
            // WeakEnemies and DoublePlayerHp both halve the hit, e.g. attackPower 10 deals 5; any
            // other active power-up deals full damage.
            if (PowerUpManager.Instance.ActivePowerUp == PowerUpManager.PowerUpType.WeakEnemies || PowerUpManager.Instance.ActivePowerUp == PowerUpManager.PowerUpType.DoublePlayerHp)
            {
                _targetClass.Hit(attackPower / 2f);

            }
            else
            {
                _targetClass.Hit(attackPower);
            }
        }
        else
        {
            _targetClass.Hit(attackPower);
        }
    }

    /// <summary>
    /// Resets to moving and drops the target only once that target reports Dead and this enemy is
    /// still alive.
    /// </summary>
    public void CheckTargetDead()
    {
        if (!_targetClass.Dead)
            return;

        if (state == Status.Dead)
            return;


        _attacking = false;
        state = Status.Moving;
        _target = null;
        _targetClass = null;
        DeactiveAttack();
    }
}
