/*
 * Starts the desktop app. The same executable serves as the main GUI process and as the Chromium
 * browser helper process, and it tells them apart by a "--type" argument. On the GUI path,
 * Bootstrap loads the embedded app configuration and allows one instance per configuration name
 * through a named mutex and semaphore. It then starts Serilog and CEF under a per-user folder, and
 * builds and starts an ASP.NET Core host whose WebServerStartup registers services and serves
 * layered static content. The window shows the splash page first, while a background task waits
 * for content and endpoint setup, injects settings, opens command-line projects and then navigates
 * to the start page.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.Configuration;
using Com.Lego.Flipper.Windows.Configuration.Types;
using Com.Lego.Flipper.Windows.Content;
using Com.Lego.Flipper.Windows.Content.Providers;
using Com.Lego.Flipper.Windows.I18n;
using Com.Lego.Flipper.Windows.Projects;
using Com.Lego.Flipper.Windows.ServiceConfiguration;
using Com.Lego.Flipper.Windows.Util;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Serilog;

namespace Com.Lego.Flipper.Windows
{
    static public class Program
    {
        /// <summary>
        /// Holds low-level lock if another instance is already running, so we can
        /// implement the "maximize existing window" behavior.
        /// </summary>
        static private Mutex _instanceLock;

        /// <summary>
        /// Any exception that escapes Bootstrap, including one thrown by the WPF message pump, is
        /// shown in an error window run by a fresh Application. Run blocks until that window
        /// closes, so the error is logged only afterwards. If Bootstrap failed before creating the
        /// Serilog logger, this entry does not reach log.txt.
        /// </summary>
        [STAThread]
        static public void Main(string[] argv)
        {
            try
            {
                Bootstrap(argv);
            } 
            catch (Exception ex)
            {
                var errorWindow = new ErrorWindow
                {
                       Message = ex.Message,
                       Details = ex.StackTrace
                };
                var errorApp = new System.Windows.Application();
                errorApp.Run(errorWindow);

                Log.Logger?.Error(ex, "Failed to start");
            }
        }

        /// <summary>
        /// Runs when CEF relaunches this executable as a helper process, because
        /// BrowserSubprocessPath points here. It loads CefSharp.BrowserSubprocess.Core.dll from the
        /// entry assembly's folder by reflection, enables high-DPI support, then constructs
        /// BrowserSubprocessExecutable and calls its Main with the full argument list.
        /// </summary>
        static private void RunAsBrowserProcess(string[] args)
        {
            try
            {
                // CEFSharp browser subprocess cannot be reasonably statically
                // linked. The total size of required non-CRT DLLs is 180MB. This
                // does not work for Windows Store, because it has a hard 100MB limit
                // for the entire package size. So we load the browser subprocess as
                // a .Net Core application.
                var executingAssemblyFile = Assembly.GetEntryAssembly().Location;
                var assemblyFile = Path.Combine(Path.GetDirectoryName(executingAssemblyFile), "CefSharp.BrowserSubprocess.Core.dll");
                var assembly = Assembly.LoadFrom(assemblyFile);
                assembly.GetType("CefSharp.BrowserSubprocess.SubProcess").GetMethod("EnableHighDPISupport").Invoke(null, new object[0]);

                var subprocessExeType = assembly.GetType("CefSharp.BrowserSubprocess.BrowserSubprocessExecutable");
                var subprocessExe = subprocessExeType.GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
                // The Main overload is picked by its single IEnumerable<string> parameter, and the
                // string array is passed as that one argument.
                subprocessExeType.GetMethod("Main", new Type[] { typeof(System.Collections.Generic.IEnumerable<string>) }).Invoke(subprocessExe, new object[] { args });
            } catch (Exception ex)
            {
                try
                {
                    File.AppendAllText(@"c:\temp\browser.txt", ex.Message);
                } catch {}
                // Bootstrap takes this path before it assigns Log.Logger, so this entry does not
                // reach the file sink built in ConfigureLogging.
                Log.Logger.Information(ex, "Browser subprocess exit");
            }
        }

        /// <summary>
        /// Returns the per-user folder that holds the CEF cache, the CEF debug log and log.txt. A
        /// null UserDataFolder falls back to the fixed name. Creation errors are swallowed, so the
        /// path is returned even if the folder could not be created, and an existing folder is left
        /// as it is.
        /// </summary>
        static internal string GetUserDataFolder(AppConfiguration appCfg)
        {
            // Per-variant folder below the user's application data folder.
            var appDataFolderName = appCfg.UserDataFolder ?? "flipper-windows";
            var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appDataFolderName);
            try { Directory.CreateDirectory(appDataFolder); } catch {}
            return appDataFolder;
        }

        static private string GetWindowTitle(AppConfiguration appCfg)
        {
            var versionNumber = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? "4.0.4";
            return appCfg.Name + " - " + versionNumber;
        }

        /// <summary>
        /// Must run before MainWindow is constructed in Bootstrap. Cef.Initialize can be called
        /// only once per process, and the switches added below take effect only through that call.
        /// </summary>
        static private void InitializeChromium(string userDataFolder)
        {
            // BrowserSubprocessPath is this same executable, so CEF starts its helpers from it
            // with a "--type=..." argument, which Bootstrap detects and routes to
            // RunAsBrowserProcess. CommandLineArgsDisabled stops the process's own command-line
            // arguments from configuring CEF.
            var settings = new CefSharp.WinForms.CefSettings()
            {
                CachePath = Path.Combine(userDataFolder, @"CefSharp\Cache"),
                LogFile = Path.Combine(userDataFolder, @"CefSharp\debug.log"),
                CommandLineArgsDisabled = true,
                BrowserSubprocessPath = Process.GetCurrentProcess().MainModule.FileName,
                WindowlessRenderingEnabled = false
            };
            // Allow auto-play of video tools without user gesture
            settings.CefCommandLineArgs.Add("autoplay-policy", "no-user-gesture-required");
            // Enable using mic/camera without implementing getUserMedia prompt API
            settings.CefCommandLineArgs.Add("enable-media-stream", "1");
            // Don't allow pinch-to-zoom
            settings.CefCommandLineArgs.Add("disable-pinch", "1");
            // Prevent Chrome from grabbing native control of play/pause media buttons
            settings.CefCommandLineArgs.Add("disable-features", "HardwareMediaKeyHandling");

            CefSharp.Cef.Initialize(settings);
        }

        static private LoggerConfiguration ConfigureLogging(string userDataFolder, bool useDetailedLogging)
        {
            var level = useDetailedLogging ? Serilog.Events.LogEventLevel.Debug : Serilog.Events.LogEventLevel.Information;
            // Serilog's LogEventLevel values are ordered, so adding 2 moves the "Microsoft"
            // namespaces two steps up: Debug becomes Warning and Information becomes Error.
            // DefaultAppEnv always reports production, so in practice the levels are Information
            // and Error.
            var overrideLevel = level + 2;

            // Returns a configuration, not a logger. Bootstrap calls CreateLogger only after the
            // browser-subprocess and single-instance checks, so helper processes and duplicate
            // instances never open log.txt. The file sink rolls at 10,000,000 bytes and keeps
            // three files, and shared: true lets more than one process append to the same file.
            return new LoggerConfiguration()
                   .Enrich.FromLogContext()
                   .MinimumLevel.Is(level)
                   .MinimumLevel.Override("Microsoft", overrideLevel)
                   .WriteTo.Debug(
                           outputTemplate:
                           "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                   .WriteTo.File($"{userDataFolder}\\log.txt",
                                 rollingInterval: RollingInterval.Infinite,
                                 outputTemplate:
                                 "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                 fileSizeLimitBytes: 10_000_000,
                                 shared: true,
                                 rollOnFileSizeLimit: true,
                                 retainedFileCountLimit: 3
                                 );
        }

        /// <summary>
        /// Every argument goes through the project file filter. The project service is resolved and
        /// called only when at least one file remains, so a launch without project arguments never
        /// touches IProjectService here.
        /// </summary>
        static private void LoadProjectsFromCommandLine(string[] argv, IServiceProvider sp)
        {
            // Handle .prj files as command line args. Sort them correctly, then try to open.
            var projectFileFilter = sp.GetService<IProjectFileFilter>();
            var files = projectFileFilter.Apply(argv);
            if (files.Any())
            {
                var project = sp.GetService<IProjectService>();
                project.HandleFilesFromCmdLine(files);
            }
        }

        /// <summary>
        /// Runs the prepacked content copy on the thread pool. Exceptions are logged and not
        /// rethrown, so the returned task always completes without fault and the await in Bootstrap
        /// never fails on it. With IsProduction true, the first argument passed is false.
        /// </summary>
        static private Task SyncContentToDocFolderAsync(IPrepackedContentSynchronizer syncer, bool isProduction)
        {
            return Task.Run(() =>
                {
                    try
                    {
                        syncer.CopyPrepackedContent(!isProduction, false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to copy prepacked content");
                    }
                });
        }

        /// <summary>
        /// Tries to create and own a mutex named after the configuration's Name; createdNew is
        /// false when another process already created it. The static field keeps the mutex
        /// referenced for the process lifetime, so the name stays held. In the duplicate case, the
        /// semaphore shared with ListenForOtherInstanceStartup is opened by the same name and
        /// released once to wake the first instance, and Bootstrap then returns.
        /// </summary>
        static private bool IsOtherInstanceRunning(AppConfiguration appCfg)
        {
            // We only allow one instance per app configuration to run (you could, potentially,
            // run multiple flippers, for example and a quadblock).
            _instanceLock = new Mutex(true, "InstanceLock_" + appCfg.Name, out bool createdNew);
            bool otherInstanceRunning = createdNew == false;
            if (otherInstanceRunning)
            {
                // Send a signal to the running app to come to foreground
                var signal = new Semaphore(0, 10, "MaximizeSignal_" + appCfg.Name);
                signal.Release();
            }

            return otherInstanceRunning;
        }

        /// <summary>
        /// Starts a background thread, which does not keep the process alive, that waits on the
        /// named semaphore and calls action once per release; three duplicate launches mean three
        /// calls. The action runs on this thread, not on the WPF UI thread.
        /// </summary>
        static private void ListenForOtherInstanceStartup(AppConfiguration appCfg, Action action)
        {
            var thread = new Thread(()=> {
                var signal = new Semaphore(0, 10, "MaximizeSignal_" + appCfg.Name);
                while (true) {
                    signal.WaitOne();
                    action();
                }
            }) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Order matters here. Configuration and the user data folder come first because logging
        /// and CEF need them. The subprocess check runs before the instance check so CEF helpers
        /// are not treated as duplicates. CEF initializes before the window exists, and wpfApp.Run
        /// at the end blocks until the main window closes.
        /// </summary>
        static private void Bootstrap(string[] argv)
        {
            var appEnv = new DefaultAppEnv();
            var variantFileProvider = new DefaultVariantSelectorFileProvider(new DefaultEmbeddedResourceProvider());
            var appCfg = variantFileProvider.LoadAppConfig();
            var verCfg = variantFileProvider.LoadVersions();

            // This needs to be read before configuring the service container, because we
            // need it to start serilog and initialize cef.
            string userDataFolder = GetUserDataFolder(appCfg);
            
            // Configure logging into userDataFolder
            LoggerConfiguration logCfg = ConfigureLogging(userDataFolder, appEnv.UseDetailedLogging);
            
            // Check if we need to run in browser process mode. No loggging is configured in
            // this case, since logging to file while the main process is running will cause
            // problems.
            bool isBrowserProcess = argv.Any(a => a.Contains("--type"));
            // Any argument containing "--type" takes this path, which skips logging, the
            // single-instance check and the web host.
            if (isBrowserProcess)
            {
                RunAsBrowserProcess(argv);
                return;
            }

            // Bail if another instance is already showing a GUI view.
            if (IsOtherInstanceRunning(appCfg))
            {
                // The running instance has already been signalled to come forward, so this process
                // starts nothing further.
                return;
            }

            // Start serilog
            Log.Logger = logCfg.CreateLogger();

            // Output version
            Log.Logger.Information(" ***********************************");
            // This is the entry assembly's assembly version; the window title uses the file
            // version attribute instead.
            Log.Logger.Information(" --- Starting v" + Assembly.GetEntryAssembly().GetName().Version + " --- ");
            Log.Logger.Information(" ***********************************");

            // Initialize cef locale and cache path before doing anything
            InitializeChromium(userDataFolder);

            // Need at least one WPF application to draw icons etc correctly. The window is
            // created below because we want to pass the host services to it, and the host
            // is initialized to contain the window below. Ad-hoc.
            var mainWindow = new MainWindow();

            // Register all non-static services in the service provider.
            var host = WebHost.CreateDefaultBuilder(argv)
                              .UseStartup<WebServerStartup>()
                              .ConfigureServices(services =>
                                  {
                                      // These instances are created before the host, so its
                                      // container hands out the same objects Bootstrap keeps
                                      // using, including the already constructed main window.
                                      services.AddSingleton<AppConfiguration>(appCfg);
                                      services.AddSingleton<VersionConfiguration>(verCfg);
                                      services.AddSingleton<IAppEnv>(appEnv);
                                      services.AddSingleton<IVariantSelectorFileProvider>(variantFileProvider);
                                      services.AddSingleton<IMainWindow>(mainWindow); // Ad-hoc intitialization, MainWindow can be used.
                                  })
                              .UseSerilog()
                              .Build();

            // Content copying starts before the server so the two overlap. The task is awaited
            // only in the background initialization below.
            IPrepackedContentSynchronizer syncer = host.Services.GetService<IPrepackedContentSynchronizer>();
            var contentCopyTask = SyncContentToDocFolderAsync(syncer, appEnv.IsProduction);

            // Load content configuration
            var configurationSvc = host.Services.GetService<IConfigurationService>();
            // Like the content copy, this task starts now and is awaited later in the background
            // initialization.
            var endpointConfigurationTask = configurationSvc.GetEndpointConfigurationAsync();

            // Start webserver
            host.Start();

            // Determine urls
            var splashUrl = new Uri("http://localhost:8080/splash.html");
            if (appEnv.IsProduction)
            {
                // Port numbers are random and assigned by Kestrel
                var port = new Uri(host.ServerFeatures.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>().Addresses.FirstOrDefault()).Port;
                splashUrl = new UriBuilder(splashUrl) { Port = port }.Uri;
            }

            // Initialize browser window
            mainWindow.Title = GetWindowTitle(appCfg);
            mainWindow.FileDropHandler = host.Services.GetService<IFileDropHandler>();
            mainWindow.Address = splashUrl.ToString(); // Always splash, there's no problem if ws is not initialized yet (it will connect when it is)
            mainWindow.EnableLogging(host.Services.GetService<Microsoft.Extensions.Logging.ILogger<MainWindow>>());
            // Registered once the window is configured, so each later launch signal has a window
            // to act on.
            ListenForOtherInstanceStartup(appCfg, mainWindow.MoveIntoForeground);

            // Do rest in a background task to let the WPF UI pump show the splash screen immediately
            _ = Task.Run(async () =>
                {
                    // Nothing awaits this task. Any failure is only logged, and the window then
                    // stays on the splash page.
                    try 
                    {
                        // Wait until all content has finished synchronizing.
                        await contentCopyTask;
                        await endpointConfigurationTask;

                        // Tell JS what to connect to
                        var injectSvc = host.Services.GetService<IInjectConfigurationBuilder>();

                        // NEW JSON configuration option: appSettings as JSON string constant in the document
                        int httpPort = appEnv.IsProduction ? splashUrl.Port : appCfg.Web.Port;
                        // In production one Kestrel port serves both HTTP and WebSocket traffic,
                        // so both values equal the splash port. Otherwise the configured Web and
                        // Ws ports are used.
                        int wsPort = appEnv.IsProduction ? splashUrl.Port : appCfg.Ws.Port;
                        var json = injectSvc.Build(appCfg.AppId, appCfg.DefaultLanguage, httpPort, wsPort);

                        // The string returned by Build is placed verbatim into a JavaScript
                        // assignment, so it has to be a valid object expression.
                        mainWindow.RunJsInBrowser("window.appSettings = " + json +";");

                        // Initialize the project service
                        host.Services.GetService<IProjectService>().Initialize();

                        // This will handle .prj files as command line args.
                        LoadProjectsFromCommandLine(argv, host.Services);

                        // Navigate to the start page
                        var startPageUrl = new UriBuilder(splashUrl) { Path = "" }.Uri.ToString();
                        Log.Logger.Information("Ready to go - switch to " + startPageUrl);
                        mainWindow.Address = startPageUrl;
                    } catch (Exception ex)
                    {
                        Log.Logger.Error(ex, "Failed to initialize");
                    }
                });

            // Main message pump
            var wpfApp = new System.Windows.Application();
            // Run blocks this STA thread until the main window closes. Exceptions from the pump
            // surface in the catch in Main.
            wpfApp.Run(mainWindow);
        }

        /// <summary>
        /// Startup class for the web host. ASP.NET Core constructs it with the AppConfiguration and
        /// IAppEnv singletons registered in Bootstrap, then calls ConfigureServices and Configure.
        /// </summary>
        private class WebServerStartup
        {
            private readonly AppConfiguration _appCfg;
            private readonly IAppEnv _appEnv;
            private readonly bool _isEv3;
            private readonly bool _isRetail;

            public WebServerStartup(AppConfiguration appCfg, IAppEnv appEnv)
            {
                _appCfg = appCfg;
                _appEnv = appEnv;
                // Both flags are case-insensitive substring tests on AppId; an AppId of "x-EV3"
                // sets _isEv3.
                _isEv3 = appCfg.AppId.ToLower().Contains("ev3");
                _isRetail = appCfg.AppId.ToLower().Contains("retail");
            }

            // This method gets called by the runtime. Use this method to add services to the container.
            public void ConfigureServices(IServiceCollection services)
            {
                services.AddOptions();

                services.AddCors(options =>
                {
                    // The "open" policy allows any origin, method and header, and Configure
                    // applies it by this name.
                    options.AddPolicy("open",
                            b => b.AllowAnyOrigin()
                            .AllowAnyMethod()
                            .AllowAnyHeader());
                });

                services.AddMvc(o => o.EnableEndpointRouting = false);

                // Each interface below gets one shared instance for the host's lifetime. The
                // Add... extension methods at the end receive the flags computed in the
                // constructor.
                services
                // This service simplifies handling of embedded resources.
                    .AddSingleton<IEmbeddedResourceProvider, DefaultEmbeddedResourceProvider>()

                // Service responsible for streaming prepacked content.
                    .AddSingleton<IPrepackedContentProvider, EmbeddedResourcesPrepackedContentProvider>()

                    .AddSingleton<IHttpHelper, DefaultHttpHelper>()

                // This service resolves content paths.
                    .AddSingleton(typeof(IPathHelper), typeof(RetailPathHelper))

                // Service responsible for handling JSON operations.
                    .AddSingleton<IJsonHelper, DefaultJsonHelper>()

                // Service responsible for creating observable helpers.
                    .AddSingleton<IObserverableHelperFactory, ErrorLoggingObserverableHelperFactory>()

                // This service supports our i18n implementation.
                    .AddSingleton<ITextService, EmbeddedJsonTextService>()

                // This service wraps up and manage configuration data.
                    .AddSingleton<IInjectConfigurationBuilder, DefaultInjectConfigurationBuilder>()

                // Configuration services
                    .AddClientRpcApi(_appEnv.UseDetailedLogging, _isEv3)
                    .AddConfigurationService(_appEnv.IsProduction)
                    .AddHubService(_isEv3)
                    .AddProjectService()
                    .AddContentService()
                    .AddUIService();
            }

            // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
            public void Configure(IApplicationBuilder app, IHostingEnvironment env, IServiceProvider serviceProvider, IOptions<KestrelServerOptions> kestrelOptions)
            {
                // The developer exception page is added only when the hosting environment is
                // Development.
                if (env.IsDevelopment())
                {
                    app.UseDeveloperExceptionPage();
                }

                // Don't expose kestrel server string publicly
                kestrelOptions.Value.AddServerHeader = false;

                // Auto-select ports for production
                if (_appEnv.IsProduction)
                {
                    // Port 0 lets the operating system pick a free port, which Bootstrap reads
                    // back after Start. Binding to loopback keeps the server reachable only from
                    // this machine.
                    kestrelOptions.Value.Listen(System.Net.IPAddress.Loopback, 0);
                } else
                {
                    // Outside production, two fixed loopback ports are bound: one from the Ws
                    // configuration and one from the Web configuration.
                    kestrelOptions.Value.Listen(System.Net.IPAddress.Loopback, _appCfg.Ws.Port);
                    kestrelOptions.Value.Listen(System.Net.IPAddress.Loopback, _appCfg.Web.Port);
                }

                // CORS comes first, so the open policy also applies to what MVC and the feature
                // middleware answer.
                app.UseCors("open");

                // Static file handling is added after these, so it only sees requests the MVC and
                // feature middleware did not handle.
                app.UseMvc()
                   .UseWebSockets()
                   .UseClientRpcApi()
                   .UseHubService()
                   .UseConfigurationService()
                   .UseUIService();

                // Custom type provider which handles both default .Net Core types and types which are missing.
                var contentTypeProvider = new CustomContentTypeProvider();

                // Retail/embedded resources content provider
                IWebContentProvider prepackedProvider = (IWebContentProvider)serviceProvider.GetService<IPrepackedContentProvider>();
                // The registered IPrepackedContentProvider must also implement
                // IWebContentProvider, or the cast above throws. Requested paths get a prefix, so
                // /index.html is looked up as assets/webapp/renderer/index.html.
                prepackedProvider = new RewritePathWebContentProvider(prepackedProvider, p => "assets/webapp/renderer" + p);

                // Language-dependent document loader
                IPathHelper pathHelper = serviceProvider.GetService<IPathHelper>();
                // Wraps a physical provider rooted at pathHelper.ContentPath and is given the
                // configuration's DefaultLanguage as its default.
                var languageContentProvider = new FlipperContentWebContentProvider(Options.Create(new FlipperContentWebContentProvider.Options() { DefaultLanguage = _appCfg.DefaultLanguage}), new PhysicalFileProvider(pathHelper.ContentPath));

                // Configure static files handling
                var fileProvider = new CompositeFileProvider(new IFileProvider[]
                {
                    languageContentProvider,
                    prepackedProvider
                });

                // CompositeFileProvider returns the file from the first provider that has it, so
                // content on disk overrides embedded prepacked files with the same path.
                // UseDefaultFiles rewrites directory requests to a default document and must come
                // before UseStaticFiles, which then serves that document.
                app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = fileProvider});
                app.UseStaticFiles(new StaticFileOptions { FileProvider = fileProvider, ContentTypeProvider = contentTypeProvider });
            }
        }
    }
}
