// Stand-in for the outside library's JSON extensions: text or token as a JObject.
using Newtonsoft.Json.Linq;
using SoldeNia.Extensions.Json;

namespace SoldeNia.Extensions
{
    public static class JsonExtensions
    {
        public static JObject AsJsonObject(this string text) => JsonObjects.Parse(text);

        public static JObject AsJsonObject(this JToken token) => JsonObjects.From(token);
    }
}
