/*
 * Detects enemies reaching a fixed line: every physics step tests a box around this object and
 * sets collided, which nothing here clears.
 */
using UnityEngine;


public class EndChecker : MonoBehaviour
{
    public static EndChecker Instance;
    private GameConstants _gameConstants;
    public bool collided;
    private GameManager _manager;

    private void Awake()
    {
        // One instance is kept across scene loads; later copies destroy themselves.
        if (Instance == null) Instance = this;
        else Destroy(gameObject);

        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        _gameConstants = GameConstants.Instance;
        _manager = GameManager.Instance;
    }

    private void FixedUpdate()
    {
        // The box is 2 wide, 30 tall, unrotated and filtered to the enemy layer.
        var objects =
            Physics2D.OverlapBoxAll(transform.position, new Vector2(2, 30), 0, _gameConstants.enemyLayer);
        if (objects.Length != 0)
            collided = true;
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position, new Vector2(2, 30));
    }
}
