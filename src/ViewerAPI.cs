/*
 * Declares two marker attributes: MixerSyncVar for fields, which carries an update interval
 * defaulting to 1, and MixerRpcMethod for methods, which holds no data.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using WebSocketSharp;
using Newtonsoft.Json.Linq;
using SysaFen.Game.ViewerTown;

[AttributeUsage(AttributeTargets.Field)]
public class MixerSyncVar : Attribute
{
    public float updateInterval;
    public MixerSyncVar(double newUpdateInterval = 1.0)
    {
        updateInterval = (float)newUpdateInterval;
    }
}
[AttributeUsage(AttributeTargets.Method)]
public class MixerRpcMethod : Attribute
{
    public MixerRpcMethod()
    {

    }
}
