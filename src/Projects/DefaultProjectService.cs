/*
 * Keeps the project files given on the command line or dropped on the window, and tells the
 * connected web clients with the notification filesToOpen. GetFilesToOpen hands the kept files over
 * once, each as its path and its contents in base64; a file that can't be read is logged and left
 * out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Lego.Flipper.Windows.ClientRpc;
using Com.Lego.Flipper.Windows.Content;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Projects
{
    public class DefaultProjectService : IProjectService, IFileDropHandler
    {
        private readonly ILogger _logger;
        private readonly IPathHelper _pathHelper;
        private readonly IProjectFileFilter _projectFileFilter;
        private readonly IClientRpcApi _clientRpcApi;
        private readonly List<string> _filesToOpen = new List<string>();

        public DefaultProjectService(ILogger<DefaultProjectService> logger, IPathHelper pathHelper, IProjectFileFilter projectFileFilter, IClientRpcApi clientRpcApi)
        {
            _logger = logger;
            _pathHelper = pathHelper;
            _projectFileFilter = projectFileFilter;
            _clientRpcApi = clientRpcApi;
        }

        public void Initialize()
        {
            Directory.CreateDirectory(_pathHelper.ProjectPath);
        }

        public void HandleFilesFromCmdLine(IEnumerable<string> files)
        {
            lock (_filesToOpen)
            {
                _filesToOpen.AddRange(files);
            }
            _clientRpcApi.Notify("filesToOpen");
        }

        public void HandleFileDrop(string[] files)
        {
            var projectFiles = _projectFileFilter.Apply(files);
            if (projectFiles.Any())
            {
                HandleFilesFromCmdLine(projectFiles);
            }
        }

        public JToken[] GetFilesToOpen()
        {
            string[] files;
            lock (_filesToOpen)
            {
                files = _filesToOpen.ToArray();
                _filesToOpen.Clear();
            }

            var result = new List<JToken>();
            foreach (var file in files)
            {
                try
                {
                    result.Add(new JObject { ["path"] = file, ["data"] = Convert.ToBase64String(File.ReadAllBytes(file)) });
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, $"Failed to read {file}");
                }
            }
            return result.ToArray();
        }
    }
}
