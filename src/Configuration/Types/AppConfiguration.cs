/*
 * Typed form of the embedded app configuration resource, filled by JSON deserialization: name,
 * ids, folders, file associations, offered languages, and the web and WebSocket ports.
 */
using System.Collections.Generic;

namespace Com.Lego.Flipper.Windows.Configuration.Types
{
    public class AppConfiguration
    {
        /// <summary>
        /// One file association, given as a name and an extension.
        /// </summary>
        public class FileAssociationCfg
        {
            public string Name { get; set; }
            public string Ext { get; set; }
        }

        public string Name { get; set; }
        public string DefaultLanguage { get; set; }
        public string AppId { get; set; }
        public string ProjectFolder { get; set; }
        public string ContentFolder { get; set; }
        public string UserDataFolder { get; set; }
        public List<FileAssociationCfg> FileAssociations { get; set; }
        public List<string> AvailableLanguages { get; set; }
        public WebAddress Web { get; set; }
        public WebAddress Ws { get; set; }
    }
}
