// Stand-in for MiniJSON's Json: parsing and writing are handed on to Newtonsoft.Json, converting
// between its token tree and the plain types MiniJSON uses (Dictionary<string, object>,
// List<object>, long, double, bool, string, null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, integers as long; null for malformed input.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    var token = JToken.ReadFrom(reader);
                    if (reader.Read()) return null;
                    return ToPlain(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JTokenType.Array:
                    return token.Select(ToPlain).ToList();
                case JTokenType.Integer:
                    var value = ((JValue)token).Value;
                    return value is long ? value : (double)(BigInteger)value;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        /// <summary>Dictionaries, lists and arrays, strings, numbers, bools and null; enums and anything else as their string.</summary>
        public static string Serialize(object obj) { return ToToken(obj).ToString(Formatting.None); }

        private static JToken ToToken(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case string s:
                    return new JValue(s);
                case bool b:
                    return new JValue(b);
                case IDictionary dictionary:
                    var jObject = new JObject();
                    foreach (DictionaryEntry entry in dictionary) jObject[entry.Key.ToString()] = ToToken(entry.Value);
                    return jObject;
                case IEnumerable list:
                    return new JArray(list.Cast<object>().Select(ToToken));
                case char c:
                    return new JValue(c.ToString());
                case Enum e:
                    return new JValue(e.ToString());
                case float or double or decimal or sbyte or byte or short or ushort or int or uint or long or ulong:
                    return new JValue(value);
                default:
                    return new JValue(value.ToString());
            }
        }
    }
}
