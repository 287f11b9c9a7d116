/*
 * On start, sets the Stage1Coin bool on the lord object's Animator.
 */
using UnityEngine;

public class Stage1CoinTut : MonoBehaviour
{
    [SerializeField] private GameObject lord;

    // Use this for initialization
    void Start()
    {
        lord.GetComponent<Animator>().SetBool("Stage1Coin", true);

    }
}
