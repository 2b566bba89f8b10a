using Newtonsoft.Json;

namespace IxroLix.Events
{
    /// <summary>
    /// Writes the queued events as JSON for the event files.
    /// </summary>
    static class LightJson
    {
        public static string ObjectToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
