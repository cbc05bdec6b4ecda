/*
 * Resolves the folders from the app configuration: content and projects below the user's
 * documents, user data where Program.GetUserDataFolder puts it. The content folder is created
 * when it is resolved, because a file provider is built on it before the content copy ends;
 * creation errors are swallowed.
 */
using System;
using System.IO;
using Com.Lego.Flipper.Windows.Configuration.Types;

namespace Com.Lego.Flipper.Windows.Content
{
    public class RetailPathHelper : IPathHelper
    {
        private readonly AppConfiguration _appCfg;

        public RetailPathHelper(AppConfiguration appCfg)
        {
            _appCfg = appCfg;
        }

        public string ContentPath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _appCfg.ContentFolder);
                try { Directory.CreateDirectory(path); } catch {}
                return path;
            }
        }

        public string ProjectPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _appCfg.ProjectFolder);
            }
        }

        public string UserDataPath
        {
            get
            {
                return Program.GetUserDataFolder(_appCfg);
            }
        }
    }
}
