/*
 * Logs how a Unix seconds timestamp read from a JSON string turns into DateTimeOffset and DateTime
 * values. It covers a round trip through Unix seconds, UTC and local conversion, and the Kind of
 * each DateTime.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Random = System.Random;

public class DateTimeFun : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var ticks = JObject.Parse(@"{""date"": ""1585305549""}")["date"];
        var realLocalTicksF = DateTimeOffset.FromUnixTimeSeconds((long)ticks);
        Debug.Log(realLocalTicksF);
        Debug.Log(realLocalTicksF.ToUniversalTime());
        var elReal = DateTimeOffset.FromUnixTimeSeconds(realLocalTicksF.ToUnixTimeSeconds());
        Debug.Log(elReal);

        Debug.Log(realLocalTicksF.DateTime);
        
        // The offset from Unix seconds is zero, so this DateTime holds UTC clock time with Kind
        // Unspecified.
        var realLocalTicks = elReal.DateTime;
        Debug.Log(realLocalTicks);
        // ToLocalTime treats an Unspecified value as UTC, so both differences measure time since
        // the timestamp.
        Debug.Log(DateTime.Now - realLocalTicks.ToLocalTime());
        Debug.Log(DateTime.UtcNow - realLocalTicks);
        Debug.Log(DateTime.Now.Kind);
        Debug.Log(realLocalTicks.Kind);
        Debug.Log(realLocalTicks.ToLocalTime().Kind);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
