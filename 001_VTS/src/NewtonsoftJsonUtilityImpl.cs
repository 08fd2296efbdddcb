using Newtonsoft.Json;

namespace VTS.Core
{
    /// <summary>
    /// JSON of the Live2D Cubism Editor link's messages; null fields are left out.
    /// </summary>
    public class NewtonsoftJsonUtilityImpl
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        public T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
