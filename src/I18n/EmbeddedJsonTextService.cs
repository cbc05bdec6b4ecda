/*
 * The registered text service. Nothing in this program calls a member of it, so it holds none.
 */
namespace Com.Lego.Flipper.Windows.I18n
{
    public class EmbeddedJsonTextService : ITextService
    {
    }
}
