/*
 * Runs a rabbit that pops up at a random spot every two minutes and can be clicked once while up
 * for one coin. The Motion coroutine loops forever: it waits, rises from down to up, stays four
 * seconds, then sinks back. It keeps _state and _collected, which OnMouseUpAsButton reads to
 * decide whether a click counts. A counted click spawns a coin that flies to the coin counter and
 * adds to DataManager's coin total when it lands.
 */
using System;
using System.Collections;
using UnityEngine;

public class RabitManager : MonoBehaviour
{
    private enum State
    {
        Up,
        Down
    }
    [SerializeField] float up;
    [SerializeField] float down;
    [SerializeField] float left;
    [SerializeField] float right;
    [SerializeField] float speed = 10f;

    private State _state = State.Down;
    /// <summary>
    /// Starts false, so a click before the first appearance passes this check, but _state is still
    /// Down and blocks it.
    /// </summary>
    private bool _collected = false;

    private void Start()
    {
        StartCoroutine(nameof(Motion));
    }

    private void OnMouseUpAsButton()
    {
        if (_collected)
        {
            return;
        }
        if (_state == State.Down)
        {
            return;
        }
        StartCoroutine(GenerateReward(transform.position));
        _collected = true;
    }

    private IEnumerator Motion()
    {
        var t = transform;
        while (true)
        {
            yield return new WaitForSeconds(120);
            // Each appearance picks a new x between left and right and starts at the down height.
            t.localPosition = new Vector3(UnityEngine.Random.Range(left, right), down, t.position.z);
            // Rises at speed units per second; with speed 10 and up 5 units above down, the climb
            // takes about half a second.
            while (t.localPosition.y < up)
            {
                t.localPosition += speed * Time.deltaTime * Vector3.up;
                yield return new WaitForEndOfFrame();
            }

            // The rabbit becomes clickable only once fully up, and stays clickable while it sinks
            // until the flag below is set.
            _collected = false;
            _state = State.Up;
            yield return new WaitForSeconds(4);
            while (t.localPosition.y > down)
            {
                t.localPosition += speed * Time.deltaTime * Vector3.down;
                yield return new WaitForEndOfFrame();
            }

            // Blocks clicks between appearances even though _state stays Up.
            _collected = true;
        }
    }

    private IEnumerator GenerateReward(Vector3 startPos)
    {
        // Spawns one coin up to 0.6 units off the rabbit on each axis.
        var coin = Instantiate(GameConstants.Instance.UiCoin, startPos + Vector3.right * UnityEngine.Random.Range(-0.6f, 0.6f) + Vector3.up * UnityEngine.Random.Range(-0.6f, 0.6f), Quaternion.identity);
        StartCoroutine(HandleCurrency(coin));
        yield return new WaitForSeconds(.1f);
    }

    private IEnumerator HandleCurrency(GameObject obj)
    {
        var firstPos = obj.transform.position;
        float t = 0;
        while (t < 1f)
        {
            // t grows by four times the frame time, so the flight to CoinPlace takes about a
            // quarter second, e.g. about 15 frames at 60 fps.
            t += Time.deltaTime * 4;
            obj.transform.position = Vector3.Lerp(firstPos, GameConstants.Instance.CoinPlace.transform.position , t);
            yield return null;
        }
        // The coin counts only when the flight ends, not when the rabbit is clicked.
        DataManager.Instance.Coin += 1;
        Destroy(obj);
    }
}
