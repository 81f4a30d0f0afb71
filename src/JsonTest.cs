using UnityEngine;
using Newtonsoft.Json.Linq;

public class JsonTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var thing = JObject.Parse(@"{""msg"": 5, ""dings"": null}");
        // An explicit JSON null gives a token of type Null, not a C# null, so both checks are
        // needed; this logs False.
        Debug.Log(thing.SelectToken("dings") != null && thing.SelectToken("dings").Type != JTokenType.Null);
        Debug.Log((int?)thing["msg"]);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
