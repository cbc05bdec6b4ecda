/*
 * Reads an embedded resource as text, or deserializes it from JSON with Json.NET's default
 * settings. Both rely on IEmbeddedResourceProvider.Get returning a non-null stream.
 */
using System.IO;
using Newtonsoft.Json;

namespace Com.Lego.Flipper.Windows.Util
{
    static public class EmbeddedResourceProviderExtensions
    {
        static public string GetText(this IEmbeddedResourceProvider self, string path)
        {
            using (var stream = new StreamReader(self.Get(path)))
            {
                return stream.ReadToEnd();
            }
        }

        static public T GetFromJson<T>(this IEmbeddedResourceProvider self, string path)
        {
            return JsonConvert.DeserializeObject<T>(self.GetText(path));
        }
    }
}
