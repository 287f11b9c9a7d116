/*
 * Shows or hides the tik object to mark whether a mission reward can be claimed.
 */
using UnityEngine;

public class MissionButtonManager : MonoBehaviour
{
    [SerializeField] private GameObject tik;

    public void ReadyToClaim()
    {
        tik.SetActive(true);
    }

    public void NothingToClaim()
    {
        tik.SetActive(false);
    }
}
