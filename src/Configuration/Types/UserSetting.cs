/*
 * Wraps one setting value as an object with a Value property.
 */
namespace Com.Lego.Flipper.Windows.Configuration.Types
{
    public class UserSetting
    {
        public object Value { get; set; }
    }
}
