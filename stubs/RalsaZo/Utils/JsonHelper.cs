using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RalsaZo.Utils
{
    public static class JsonHelper
    {
        public static string Serialize(object value, bool indented, bool ignoreNulls, bool camelCase)
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = indented ? Formatting.Indented : Formatting.None,
                NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            if (camelCase)
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return JsonConvert.SerializeObject(value, settings);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
