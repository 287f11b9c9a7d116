/*
 * Hides a lock by setting its Animator's Hide flag, or deactivates it.
 */
using UnityEngine;

public class Lock : MonoBehaviour
{
    public void Hide()
    {
        GetComponent<Animator>().SetBool("Hide",true);
    }

    public void DeActive()
    {
        gameObject.SetActive(false);
    }
}
