/*
 * Facts about the runtime environment: package identity, platform string and production mode.
 */
namespace Com.Lego.Flipper.Windows.Util
{
    public interface IAppEnv
    {
        bool IsUwp { get; }
        string Platform { get; }
        bool IsProduction { get; }
        bool UseDetailedLogging { get; }
    }
}
