/*
 * Loads the "Loading" scene when no object named "DataManager" exists yet.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DefaultSceneLoader : MonoBehaviour
{
    private void Awake()
    {
        if (GameObject.Find("DataManager") == null)
            SceneManager.LoadScene("Loading");
    }
}
