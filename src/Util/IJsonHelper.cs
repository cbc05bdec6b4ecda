/*
 * JSON operations shared by the app's services.
 */
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Util
{
    /// <summary>
    /// ConfigurationServiceConfiguration resolves this from the container for the settings
    /// observer, and RuleTests uses it to build services directly.
    /// </summary>
    public interface IJsonHelper
    {
        string Serialize(object obj, bool useCamelCase, bool prettyPrint);
        JObject ToJObject(object obj, bool useCamelCase);
        T Deserialize<T>(string json);
        string Merge(string json, object mergeIn);
    }
}
