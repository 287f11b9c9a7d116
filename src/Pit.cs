/*
 * Turns a pit's particle effects on and off. Highlight activates every child of the particles
 * object and makes it loop.
 */
using MonoBehaviourSingleton.Utilities;
using UnityEngine;

public class Pit : MonoBehaviour
{
    [SerializeField] private Material normalMat;
    [SerializeField] private Material highlightMat;
    [SerializeField] private GameObject particles;

    private void Start()
    {
    }

    public void Highlight()
    {
        for (int i = 0; i < particles.transform.childCount; i++)
        {
            particles.transform.GetChild(i).gameObject.SetActive(true);
            ParticleSystem.MainModule main = particles.transform.GetChild(i).gameObject.GetComponent<ParticleSystem>().main;
            main.loop = true;
        }
    }

    /// <summary>
    /// Only turns looping off and leaves the children active, so each system finishes its current
    /// cycle instead of stopping at once.
    /// </summary>
    public void UnHighlight()
    {
        for (int i = 0; i < particles.transform.childCount; i++)
        {
            ParticleSystem.MainModule main = particles.transform.GetChild(i).gameObject.GetComponent<ParticleSystem>().main;
            main.loop = false;
        }
    }
}
