/*
 * The text service of the app's translations. It is registered, but nothing in this program calls
 * a member of it, so it declares none.
 */
namespace Com.Lego.Flipper.Windows.I18n
{
    public interface ITextService
    {
    }
}
