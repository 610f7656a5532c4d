// Stand-in for the outside library's JSON reading (Newtonsoft): text or token as a JObject; the AsJsonObject extensions use it.
using Newtonsoft.Json.Linq;

namespace SoldeNia.Extensions.Json
{
    public static class JsonObjects
    {
        public static JObject Parse(string text) => JObject.Parse(text);

        /// <summary>An object token as it is; a string token that holds JSON text is parsed.</summary>
        public static JObject From(JToken token)
            => token is JObject o ? o : token?.Type == JTokenType.String ? JObject.Parse((string)token) : (JObject)token;
    }
}
