/*
 * On start, sets the Stage1Start bool on the lord object's Animator.
 */
using UnityEngine;

public class Stage1StartStageTut : MonoBehaviour
{
    [SerializeField] private GameObject lord;

    // Use this for initialization
    void Start()
    {
        lord.GetComponent<Animator>().SetBool("Stage1Start", true);

    }

}
