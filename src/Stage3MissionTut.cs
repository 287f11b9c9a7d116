/*
 * On start, sets the GoToMissions bool on the lord object's Animator.
 */
using UnityEngine;

public class Stage3MissionTut : MonoBehaviour
{
    [SerializeField] private GameObject lord;

    // Use this for initialization
    void Start()
    {
        lord.GetComponent<Animator>().SetBool("GoToMissions", true);

    }
}
