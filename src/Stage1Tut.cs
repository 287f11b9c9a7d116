/*
 * Public methods set Animator bools: State1Over and State2Over on this object's own Animator,
 * StartPart3 on the lord's.
 */
using UnityEngine;

public class Stage1Tut : MonoBehaviour
{
    [SerializeField] private GameObject lord;


    public void State1Over()
    {
        GetComponent<Animator>().SetBool("State1Over", true);
    }
    public void State2Over()
    {

        GetComponent<Animator>().SetBool("State2Over", true);
    }


    public void Part3LordAnim()
    {

        lord.GetComponent<Animator>().SetBool("StartPart3", true);

    }
}
