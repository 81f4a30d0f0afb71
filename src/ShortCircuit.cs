using UnityEngine;

public class ShortCircuit : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        bool isGenerating = false;

        Debug.Log(isGenerating |= Evaluate() | Evaluate());
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private bool Evaluate()
    {
        Debug.Log("I got called");
        return true;
    }
}
