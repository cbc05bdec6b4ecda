/*
 * Supplies the endpoint configuration and the combined configuration for the web client.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Configuration
{
    public interface IConfigurationService
    {
        Task<JObject> GetEndpointConfigurationAsync();
        Task<JObject> GetGeneralConfigurationAsync(bool forceRefresh);
    }
}
