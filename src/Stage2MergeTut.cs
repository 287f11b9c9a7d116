/*
 * On start, sets the Merge bool on the lord object's Animator.
 */
using UnityEngine;

public class Stage2MergeTut : MonoBehaviour
{
    [SerializeField] private GameObject lord;

    // Use this for initialization
    void Start()
    {

        lord.GetComponent<Animator>().SetBool("Merge", true);


    }

}
