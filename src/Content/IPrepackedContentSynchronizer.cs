/*
 * Copies the content that ships with the app into the user's content folder.
 */
namespace Com.Lego.Flipper.Windows.Content
{
    public interface IPrepackedContentSynchronizer
    {
        void CopyPrepackedContent(bool force, bool clean);
    }
}
