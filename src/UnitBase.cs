/*
 * Runs one player unit on the board. In edit mode the mouse handlers drag it, highlighting free
 * tiles and the pit. On release it goes, in order of priority, to the pit, an empty tile, or a
 * merge with an equal unit, and otherwise back to its own tile; each outcome is saved through
 * GameManager. In battle mode FixedUpdate looks ahead of the unit for a living enemy and sets the
 * animator's Attack flag. The attack clip then calls AttackAnim, which hits that target. Update
 * walks the unit to its tile after a drop or a GoToTile call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's unit. In edit mode it can be dragged to a free tile, merged into an equal unit or
/// dropped in the pit; in battle it attacks the first living enemy in range ahead of it.
/// </summary>
public class UnitBase : MonoBehaviour
{
    /// <summary>
    /// Fetched in Start. Its Attack, Dead and Won flags are the only animation state the script
    /// drives.
    /// </summary>
    protected Animator animator;

    public enum Status
    {
        Idle,
        Attacking,
        Dead
    }

    public Status state;

    [SerializeField]
    private GameConstants.UnitTypes type;

    /// <summary>
    /// Levels start at 1; a merge makes a unit of level + 1.
    /// </summary>
    [SerializeField]
    private int level = 1;

    [SerializeField]
    private float attackPower = 1;

    [SerializeField]
    private float baseHealth = 10;

    /// <summary>
    /// Hits per second; the attack clip's event calls AttackAnim at this rate.
    /// </summary>
    [SerializeField]
    private float attackSpeed = 1f;

    /// <summary>
    /// Width of the look-ahead box in CheckCollisionWithEnemies.
    /// </summary>
    [SerializeField]
    private float attackRange = 1f;

    /// <summary>
    /// How far above its tile the unit stands.
    /// </summary>
    [SerializeField]
    private float verticalShift;

    /// <summary>
    /// Reset to baseHealth in Start and when a battle begins, so a BaseHealth set before either
    /// takes effect.
    /// </summary>
    private double _health = 10;

    /// <summary>
    /// Set once by Hit and never cleared here; a dead unit neither attacks nor can be picked up.
    /// </summary>
    private bool _dead;
    /// <summary>
    /// The tile the unit belongs to. Dropping it anywhere invalid sends it back here.
    /// </summary>
    private GameObject _tile;
    /// <summary>
    /// Lets FixedUpdate notice the first physics step of each battle; cleared whenever the game
    /// leaves battle mode.
    /// </summary>
    private bool _inBattle;
    private bool _goingToTile;
    /// <summary>
    /// The enemy chosen by the last range check; AttackAnim hits only this one.
    /// </summary>
    private EnemyBase _targetClass;
    /// <summary>
    /// The tiles lit on press, kept so the release can unlight exactly those.
    /// </summary>
    private readonly List<TileManager> _highlightedTiles = new List<TileManager>();

    /// <summary>
    /// True between a press that passed every check and the release. While set, the unit ignores
    /// battle and the walk to its tile.
    /// </summary>
    public bool _dragging;

    public GameConstants.UnitTypes Type => type;

    public int Level
    {
        get => level;
        set => level = value;
    }

    public float AttackPower
    {
        get => attackPower;
        set => attackPower = value;
    }

    public float BaseHealth
    {
        get => baseHealth;
        set => baseHealth = value;
    }

    public double Health
    {
        get => _health;
        set => _health = value;
    }

    public float AttackSpeed => attackSpeed;

    public GameObject Tile
    {
        get => _tile;
        set => _tile = value;
    }

    public bool Dead => _dead;

    public float GetVerticalShift => verticalShift;

    private void Start()
    {
        // Health starts full, and the animator is looked up here, before the first FixedUpdate can
        // use it.
        _health = baseHealth;
        state = Status.Idle;
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        // The walk pauses while the player drags the unit.
        if (!_goingToTile || _dragging) return;

        var place = PlaceOn(_tile);
        transform.position = Vector3.MoveTowards(transform.position, place,
            GameConstants.Instance.swapSpeed * Time.deltaTime);
        // MoveTowards lands exactly on the target, so this equality ends the walk. With swapSpeed
        // 5 and a 0.02 s frame, the unit moves 0.1 per frame until it arrives.
        if (transform.position == place) _goingToTile = false;
    }

    private void FixedUpdate()
    {
        // Outside battle, any attack stops, and the next battle will count as new.
        if (GameManager.Instance.gameState != GameManager.GameStatus.InBattleMode)
        {
            _inBattle = false;
            if (state == Status.Attacking) StopAttack();
            return;
        }

        // A new battle starts every unit from full health, after the infinite health of a win.
        if (!_inBattle)
        {
            _inBattle = true;
            _health = baseHealth;
            animator.SetBool("Won", false);
        }

        // A dead or dragged unit keeps its state but looks for no target.
        if (_dead || _dragging) return;

        // Checked every physics step: losing the target, for example to its death, drops the unit
        // back to idle.
        if (CheckCollisionWithEnemies())
        {
            state = Status.Attacking;
            animator.SetBool("Attack", true);
        }
        else if (state == Status.Attacking)
        {
            StopAttack();
        }
    }

    private void StopAttack()
    {
        state = Status.Idle;
        _targetClass = null;
        animator.SetBool("Attack", false);
    }

    /// <summary>
    /// Checks a box attackRange wide and 0.5 high ahead of the unit (to the right), lifted 0.4
    /// above the pivot, on the enemy layer; the first living enemy in it becomes the target.
    /// </summary>
    private bool CheckCollisionWithEnemies()
    {
        // With attackRange 1 the box centre is 0.5 right and 0.4 up of the pivot. It spans x to
        // x+1 and from 0.15 to 0.65 above the pivot, so nothing behind the unit is found.
        var hits = Physics2D.OverlapBoxAll(
            transform.position + Vector3.right * (attackRange / 2f) + Vector3.up * 0.4f,
            new Vector2(attackRange, 0.5f),
            0,
            GameConstants.Instance.enemyLayer
        );

        // Enemies without EnemyBase and dead ones are passed over; the first remaining hit in the
        // returned order becomes the target.
        _targetClass = hits.Select(x => x.gameObject.GetComponent<EnemyBase>())
            .FirstOrDefault(x => x != null && !x.Dead);
        return _targetClass != null;
    }

    /// <summary>
    /// Called by the attack clip's event. StrongPlayers and HalfEnemyHp each double the damage.
    /// </summary>
    public void AttackAnim()
    {
        // The target can die between the range check and the clip's event, so it is checked again
        // here.
        if (_dead || _targetClass == null || _targetClass.Dead) return;

        var damage = attackPower;
        // Only one power-up is active at a time, so damage at most doubles: an attackPower of 3
        // deals 6 under either one.
        if (PowerUpManager.Instance.IsActive &&
            (PowerUpManager.Instance.ActivePowerUp == PowerUpManager.PowerUpType.StrongPlayers ||
             PowerUpManager.Instance.ActivePowerUp == PowerUpManager.PowerUpType.HalfEnemyHp))
        {
            damage *= 2;
        }

        // Only archers play sounds on their attack, a throw and a hit together.
        if (type == GameConstants.UnitTypes.Archer)
        {
            SFXManager.Instance.WeaponThrow();
            SFXManager.Instance.WeaponHit();
        }

        _targetClass.Hit(damage);
    }

    /// <summary>
    /// Health keeps going down after death, but the unit dies only once.
    /// </summary>
    public void Hit(float damage)
    {
        _health -= damage;
        // With 2 health, a hit of 5 leaves -3 and the unit dies. A later hit of 5 leaves -8 and
        // returns here without dying again.
        if (_health > 0 || _dead) return;

        _dead = true;
        state = Status.Dead;
        animator.SetBool("Attack", false);
        animator.SetBool("Dead", true);
        SFXManager.Instance.UnitDie();
        if (type == GameConstants.UnitTypes.Shield)
        {
            // The shield's death particle is placed one unit toward negative z from the unit.
            Instantiate(GameConstants.Instance.ShieldDieParticle, transform.position + Vector3.back, Quaternion.identity);
        }
    }

    public void Won()
    {
        animator.SetBool("Won", true);
    }

    /// <summary>
    /// Walks to its place on the tile at GameConstants.swapSpeed.
    /// </summary>
    public void GoToTile(GameObject tile)
    {
        // Only the goal is set; Update does the walking over the next frames.
        _tile = tile;
        _goingToTile = true;
    }

    private Vector3 PlaceOn(GameObject tile)
    {
        // The stand point is verticalShift above the tile and two units toward negative z.
        return tile.transform.position + Vector3.up * verticalShift + Vector3.back * 2;
    }

    private void OnMouseDown()
    {
        // Pick-up checks run in order: edit mode, alive, no open panel, then the tutorial's locks
        // and permissions. Any failure leaves _dragging false, so drag and release do nothing.
        if (GameManager.Instance.gameState != GameManager.GameStatus.InEditMode) return;
        if (_dead || InGameGuiManager.Instance.panelActive) return;

        var tutorial = Tutorial.TutorialManager.Instance;
        if (tutorial.LockUnitDrag) return;
        // During the tutorial, the tile the unit stands on must be one the tutorial lets the
        // player drag from.
        if (tutorial.TutorialActive && !tutorial.PermissionToDrag(GameManager.Instance.Tiles.IndexOf(_tile))) return;
        if (tutorial.LockUnitDragWhileCoinOnGround && GameManager.Instance.Coins.Count != 0) return;

        _dragging = true;
        // Only empty, unlocked tiles other than the pit are lit, though a release on an equal unit
        // can still merge.
        foreach (var tile in GameManager.Instance.Tiles)
        {
            var tileManager = tile.GetComponent<TileManager>();
            if (tile.name == "Pit" || !tileManager.Empty || tileManager.IsLock()) continue;

            tileManager.Highlight();
            _highlightedTiles.Add(tileManager);
        }

        InGameGuiManager.Instance.Pit.GetComponent<Pit>().Highlight();
    }

    private void OnMouseDrag()
    {
        if (!_dragging) return;

        var pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // The unit follows the pointer in x and y but keeps its depth.
        transform.position = new Vector3(pointer.x, pointer.y, transform.position.z);
    }

    private void OnMouseUp()
    {
        if (!_dragging) return;

        // Highlights are cleared before any outcome, so every path out of the release leaves the
        // board unlit.
        _dragging = false;
        foreach (var tileManager in _highlightedTiles) tileManager.UnHighlight();
        _highlightedTiles.Clear();
        InGameGuiManager.Instance.Pit.GetComponent<Pit>().UnHighlight();

        var tutorial = Tutorial.TutorialManager.Instance;
        var pointer = (Vector2) Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // The pit is tested first, so a drop over both the pit and a tile deletes the unit unless
        // the tutorial forbids deletion.
        if (Physics2D.OverlapPoint(pointer, GameConstants.Instance.pitLayer) != null && !tutorial.LockUnitDelete)
        {
            DropInPit();
            return;
        }

        // The unit's own tile is excluded, so dropping it back where it stood just walks it home.
        var target = GameManager.Instance.Tiles.Find(x => x != _tile && x.GetComponent<Collider2D>().OverlapPoint(pointer));
        if (target != null)
        {
            var targetManager = target.GetComponent<TileManager>();
            var targetIndex = GameManager.Instance.Tiles.IndexOf(target);

            // A move needs an empty, unlocked tile and, in the tutorial, that tile's permission.
            if (targetManager.Empty && !targetManager.IsLock() &&
                (!tutorial.TutorialActive || tutorial.PermissionToDropUnit(targetIndex)))
            {
                MoveTo(target, targetIndex);
                return;
            }

            var other = targetManager.UnitOnIt == null ? null : targetManager.UnitOnIt.GetComponent<UnitBase>();
            // Merging needs the same type and level. Archers merge at any level. Other types merge
            // only below the number of units listed for their type: with 5 listed, levels 1 to 4
            // merge and level 5 cannot.
            if (other != null && other.Type == type && other.Level == level && !tutorial.LockUnitMerge &&
                (type == GameConstants.UnitTypes.Archer || level < GameConstants.Instance.Players[(int)type].Units.Count) &&
                (!tutorial.TutorialActive || tutorial.PermissionToMerge(targetIndex)))
            {
                MergeInto(other, target);
                return;
            }
        }

        // Any other drop, including one over no tile, sends the unit walking back to its tile.
        GoToTile(_tile);
    }

    private void MoveTo(GameObject target, int targetIndex)
    {
        // The old index is read before the tiles change, so the save gets the move from and to.
        var previousIndex = GameManager.Instance.Tiles.IndexOf(_tile);
        _tile.GetComponent<TileManager>().Empty = true;
        _tile.GetComponent<TileManager>().UnitOnIt = null;

        target.GetComponent<TileManager>().Empty = false;
        target.GetComponent<TileManager>().UnitOnIt = gameObject;
        GoToTile(target);

        GameManager.Instance.SaveTileChangeForUnit(gameObject, previousIndex, targetIndex);
    }

    /// <summary>
    /// Both units go and one of the next level stands on the target tile.
    /// </summary>
    private void MergeInto(UnitBase other, GameObject target)
    {
        // Both removals are saved first, then both tiles are cleared and both units leave Players,
        // before the new unit is added.
        GameManager.Instance.SaveUnitRemove(gameObject);
        GameManager.Instance.SaveUnitRemove(other.gameObject);

        _tile.GetComponent<TileManager>().Empty = true;
        _tile.GetComponent<TileManager>().UnitOnIt = null;
        target.GetComponent<TileManager>().Empty = true;
        target.GetComponent<TileManager>().UnitOnIt = null;

        GameManager.Instance.Players.Remove(gameObject);
        GameManager.Instance.Players.Remove(other.gameObject);
        Destroy(other.gameObject);
        // Destroy takes effect after this frame's updates, so the lines below still run on this
        // object.
        Destroy(gameObject);

        // The new unit has the next level and stands on the target tile, which was just cleared.
        GameManager.Instance.AddUnit(type, level + 1, target, true);
        Instantiate(GameConstants.Instance.MergeParticles, target.transform.position + Vector3.back * 10, Quaternion.identity);
        SFXManager.Instance.Merge();
    }

    private void DropInPit()
    {
        GameManager.Instance.Players.Remove(gameObject);
        // The unit leaves Players and the save before its tile is freed and the object is
        // destroyed.
        GameManager.Instance.SaveUnitRemove(gameObject);

        _tile.GetComponent<TileManager>().Empty = true;
        _tile.GetComponent<TileManager>().UnitOnIt = null;

        Instantiate(GameConstants.Instance.PitParticle, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }
}
