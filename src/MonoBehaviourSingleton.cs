using UnityEngine;

/// <summary>
/// Base of the scene singletons: Instance is the one object of type T in the loaded scenes,
/// inactive ones included, found on first use and kept until it is destroyed.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null) _instance = FindObjectOfType<T>(true);

            return _instance;
        }
    }
}

namespace MonoBehaviourSingleton.Utilities
{
}
