/*
 * A serializable pair of key and value strings held in lowercase public fields.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace SharpRaven
{
    [System.Serializable]
    public struct TagEntry
    {
        public string key;
        public string value;
    }
}
