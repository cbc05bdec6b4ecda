/*
 * The folders the app keeps the user's content, projects and data in.
 */
namespace Com.Lego.Flipper.Windows.Content
{
    public interface IPathHelper
    {
        string ContentPath { get; }
        string ProjectPath { get; }
        string UserDataPath { get; }
    }
}
