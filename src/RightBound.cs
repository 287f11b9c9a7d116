using UnityEngine;

public class RightBound : MonoBehaviour
{
    public float xPos;
    // Start is called before the first frame update
    void Start()
    {
        xPos = transform.position.x;    
    }
}
