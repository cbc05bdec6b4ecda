/*
 * Reports the runtime environment to the rest of the app. Package identity and the platform string
 * are computed once in the static constructor and shared by all instances. IsProduction always
 * returns true, which makes UseDetailedLogging always false.
 */
namespace Com.Lego.Flipper.Windows.Util
{
    public class DefaultAppEnv : IAppEnv
    {
        static private bool _isUwp;
        static private string _platform;
        static DefaultAppEnv()
        {
            _isUwp = DesktopBridgeHelper.IsRunningAsUwp();
            _platform = "win10" + (_isUwp? "s": "i");
        }

        public bool IsUwp
        {
            get
            {
                return _isUwp;
            }
        }

        public string Platform
        {
            get
            {
                return _platform;
            }
        }

        public bool IsProduction
        {
            get
            {
                return true;
            }
        }

        public bool UseDetailedLogging
        {
            get
            {
                return !IsProduction;
            }
        }
    }
}
