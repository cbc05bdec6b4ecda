/*
 * The main window: a WinForms host filling the window with the Chromium browser that shows the
 * web client. Scripts given to RunJsInBrowser run at once and again after every later page load,
 * so settings injected while the splash page shows are there on the start page too. Files dropped
 * on the browser go to the file drop handler.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Forms.Integration;
using CefSharp.WinForms;
using Com.Lego.Flipper.Windows.Projects;
using Microsoft.Extensions.Logging;

namespace Com.Lego.Flipper.Windows
{
    public class MainWindow : Window, IMainWindow
    {
        private readonly ChromiumWebBrowser _browser = new ChromiumWebBrowser();
        private readonly ConcurrentQueue<string> _scripts = new ConcurrentQueue<string>();
        private ILogger<MainWindow> _logger;

        public MainWindow()
        {
            _browser.AllowDrop = true;
            _browser.DragEnter += (s, e) =>
            {
                if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
                {
                    e.Effect = System.Windows.Forms.DragDropEffects.Copy;
                }
            };
            _browser.DragDrop += (s, e) =>
            {
                if (e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop) is string[] files)
                {
                    FileDropHandler?.HandleFileDrop(files);
                }
            };
            _browser.FrameLoadEnd += (s, e) =>
            {
                foreach (var script in _scripts)
                {
                    _browser.ExecuteScriptAsync(script);
                }
            };
            Content = new WindowsFormsHost { Child = _browser };
        }

        public IFileDropHandler FileDropHandler { get; set; }

        public string Address
        {
            get
            {
                return _browser.Address;
            }
            set
            {
                _logger?.LogInformation($"Navigating to {value}");
                _browser.Load(value);
            }
        }

        public void EnableLogging(ILogger<MainWindow> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Called from a background thread, so the window is changed on its own thread.
        /// </summary>
        public void MoveIntoForeground()
        {
            Dispatcher.Invoke(() =>
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
            });
        }

        public void RunJsInBrowser(string script)
        {
            _scripts.Enqueue(script);
            _browser.ExecuteScriptAsync(script);
        }
    }
}
