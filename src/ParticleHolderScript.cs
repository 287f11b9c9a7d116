using UnityEngine;

public class ParticleHolderScript : MonoBehaviour
{
    private Animator _animator;
    // Start is called before the first frame update

    private void Start()
    {
        // Stays null if this GameObject itself has no Animator component.
        _animator = GetComponent<Animator>();

    }

    // Update is called once per frame
    void Update()
    {

    }
}
