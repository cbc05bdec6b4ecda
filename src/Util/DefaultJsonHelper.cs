/*
 * Wraps Json.NET for the app. Serialize and ToJObject share the same settings, which drop null
 * properties and can camel-case names, while Deserialize and Merge use Json.NET defaults.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Com.Lego.Flipper.Windows.Util
{
    public class DefaultJsonHelper : IJsonHelper
    {
        public string Serialize(object obj, bool useCamelCase, bool prettyPrint)
        {
            // With useCamelCase, a property named DefaultLanguage is written as defaultLanguage. A
            // property whose value is null is left out rather than written as null.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = useCamelCase ? new CamelCasePropertyNamesContractResolver() : new DefaultContractResolver()
            };

            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public JObject ToJObject(object obj, bool useCamelCase)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = useCamelCase ? new CamelCasePropertyNamesContractResolver() : new DefaultContractResolver()
            };

            return JObject.FromObject(obj, JsonSerializer.Create(settings));
        }

        /// <summary>
        /// Deserialize the given string into an object of the given type
        /// </summary>
        /// <typeparam name="T">Type of the object</typeparam>
        /// <param name="json">JSON document we want to deserialize</param>
        /// <returns>The (deserialized) object</returns>
        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Serialize the given source into JSON and then merge it into the given json document
        /// </summary>
        /// <param name="json">JSON document we want to merge into</param>
        /// <param name="mergeIn">The source object we want to merge into the document</param>
        /// <returns>The merged document as a string</returns>
        public string Merge(string json, object mergeIn)
        {
            // The source object becomes a tree and is merged into the parsed document. Nested
            // objects merge property by property and source values replace existing ones. Under
            // Json.NET's default merge settings, arrays are concatenated and null source values
            // are ignored. mergeIn is converted without the camel-case or null-skipping settings
            // above, and the result is returned as indented text.
            var jsonObj = JObject.Parse(json);
            var srcObj = JObject.FromObject(mergeIn);
            jsonObj.Merge(srcObj);
            return jsonObj.ToString();
        }
    }
}
