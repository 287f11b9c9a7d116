/*
 * Unity component whose Awake, Start and Update hooks do nothing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DataLoader : MonoBehaviour
{
    private void Awake()
    {
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
