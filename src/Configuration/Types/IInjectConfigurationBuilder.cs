/*
 * Builds the startup settings that are injected into the web client as JSON.
 */
namespace Com.Lego.Flipper.Windows.Configuration.Types
{
    public interface IInjectConfigurationBuilder
    {
        string Build(string appId, string defaultLanguage, int webPort, int wsPort);
    }
}
