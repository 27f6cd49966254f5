// Stand-in for UnityEngine's JsonUtility, over Newtonsoft.Json with the engine serializer's field rules (headless engine stand-in).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>Public and [SerializeField] fields only (not properties, not [NonSerialized]); nested classes need [Serializable].</summary>
    public static class JsonUtility
    {
        public static string ToJson(object _obj)
        {
            if (_obj == null)
            {
                return "";
            }
            Serial.Callbacks(_obj, true, 0);
            return Serial.Write(_obj, _obj.GetType(), 0).ToString(Formatting.None);
        }

        public static T FromJson<T>(string _json)
        {
            if (string.IsNullOrEmpty(_json))
            {
                return default(T);
            }
            JObject json;
            try
            {
                json = JObject.Parse(_json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            object result = Serial.Create(typeof(T));
            Serial.Populate(result, json, null);
            Serial.Callbacks(result, false, 0);
            return (T)result;
        }
    }
}
