/*
 * Caches the endpoint configuration text per language.
 */
using System.Threading.Tasks;

namespace Com.Lego.Flipper.Windows.Configuration
{
    public interface IEndpointConfigurationSerializer
    {
        Task<string> Load(string lang);
        Task Save(string lang, string json);
    }
}
