using UnityEngine;

/// <summary>
/// Sits beside GameManager, which keeps a reference to it.
/// </summary>
public class Utils : MonoBehaviour
{
}
