/*
 * On start, sets the StartPart3 bool on the lord object's Animator.
 */
using UnityEngine;

public class Stage2BuyTut : MonoBehaviour
{
    [SerializeField] private GameObject lord;

    // Use this for initialization
    void Start()
    {

        lord.GetComponent<Animator>().SetBool("StartPart3", true);


    }
}
