/*
 * Takes the files that the user drops on the window.
 */
namespace Com.Lego.Flipper.Windows.Projects
{
    public interface IFileDropHandler
    {
        void HandleFileDrop(string[] files);
    }
}
