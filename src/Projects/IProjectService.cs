/*
 * Holds the project files the app was asked to open until the web client takes them.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Projects
{
    public interface IProjectService
    {
        void Initialize();
        void HandleFilesFromCmdLine(IEnumerable<string> files);
        JToken[] GetFilesToOpen();
    }
}
