using UnityEngine;

public class MyA
{
    public static MyA instance;

    public MyA()
    {
        instance = this;
    }

    public void Print()
    {
        Debug.Log(instance == this);
    }
}

public class MyB : MyA
{
    /// <summary>
    /// The base constructor runs first, and both assign the same object, so Print logs True.
    /// </summary>
    public MyB() 
    {
        instance = this;
    }
}

public class SingletonFun : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var someObject = new MyB();
        someObject.Print();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
