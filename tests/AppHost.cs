/*
 * Starts the app's web host the way Program.Bootstrap does, without the window, which can't run
 * here: the embedded configuration, the user data folder, the five singletons, and Program's own
 * WebServerStartup. HOME points at a temporary folder first, so the app's documents and user data
 * stay inside it. MVC looks for controllers in the application assembly, and the app's assembly
 * holds the WPF windows, which can't be loaded here, so the tests' assembly is named instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.Configuration;
using Com.Lego.Flipper.Windows.Configuration.Types;
using Com.Lego.Flipper.Windows.Util;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Com.Lego.Flipper.Windows.Tests
{
    /// <summary>
    /// One instance is shared by every test class in the "host" collection: the same server, HOME
    /// folder and files. Tests must undo any shared state they change, or later tests see it.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        private class NoWindow : IMainWindow
        {
        }

        /// <summary>
        /// A fresh GUID folder per run keeps separate or leftover runs from colliding.
        /// </summary>
        public string Home { get; } = Path.Combine(Path.GetTempPath(), "apphost-" + Guid.NewGuid().ToString("N"));
        public IWebHost Host { get; }
        public int Port { get; }
        public HttpClient Http { get; } = new HttpClient();

        public AppHost()
        {
            // Documents and .config are created before any service resolves paths beneath HOME.
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Directory.CreateDirectory(Path.Combine(Home, ".config"));
            Environment.SetEnvironmentVariable("HOME", Home);
            // XDG_CONFIG_HOME is cleared so .NET's per-user config folder falls back to
            // HOME/.config, the folder just created.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);

            var appEnv = new DefaultAppEnv();
            var variantFileProvider = new DefaultVariantSelectorFileProvider(new DefaultEmbeddedResourceProvider());
            var appCfg = variantFileProvider.LoadAppConfig();
            var verCfg = variantFileProvider.LoadVersions();
            // Called only for what it does to the user data folder; its return value is not used.
            Program.GetUserDataFolder(appCfg);
            // WebServerStartup is a non-public nested type of Program, found by reflection. If it
            // is renamed, GetNestedType returns null and UseStartup fails.
            Host = WebHost.CreateDefaultBuilder(new string[0])
                          .UseStartup(typeof(Program).GetNestedType("WebServerStartup", BindingFlags.NonPublic))
                          .ConfigureServices(services =>
                              {
                                  // These singletons are the ones the startup's services depend
                                  // on. For example, AppConfiguration feeds the options callbacks
                                  // in ConfigurationServiceConfiguration.
                                  services.AddSingleton<AppConfiguration>(appCfg);
                                  services.AddSingleton<VersionConfiguration>(verCfg);
                                  services.AddSingleton<IAppEnv>(appEnv);
                                  services.AddSingleton<IVariantSelectorFileProvider>(variantFileProvider);
                                  // An empty window object satisfies the IMainWindow dependency
                                  // without creating any UI.
                                  services.AddSingleton<IMainWindow>(new NoWindow());
                              })
                          .UseSetting(WebHostDefaults.ApplicationKey, typeof(AppHost).Assembly.GetName().Name)
                          .Build();
            // The port is read from the first address the server bound, not hard-coded, so the
            // tests follow whatever address the host was configured with.
            Host.Start();
            Port = new Uri(Host.ServerFeatures.Get<IServerAddressesFeature>().Addresses.First()).Port;
            // Relative URLs such as "splash.html" resolve against this base. The trailing slash
            // keeps the root path during resolution.
            Http.BaseAddress = new Uri($"http://127.0.0.1:{Port}/");
        }

        public T Get<T>()
        {
            // GetService returns null for an unregistered type rather than throwing.
            return Host.Services.GetService<T>();
        }

        public async Task<RpcClient> ConnectAsync()
        {
            var socket = new ClientWebSocket();
            // The root path is used, but the middleware accepts a WebSocket request on any path.
            await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{Port}/"), CancellationToken.None);
            return new RpcClient(socket);
        }

        public void Dispose()
        {
            Host.Dispose();
            // Cleanup errors, such as a file still held open, are ignored. A leftover temp folder
            // does not affect later runs.
            try { Directory.Delete(Home, true); } catch {}
        }
    }

    /// <summary>
    /// A web client's end of the JSON-RPC WebSocket.
    /// </summary>
    public sealed class RpcClient : IDisposable
    {
        private readonly ClientWebSocket _socket;
        /// <summary>
        /// Ids are per client: the first request sends id 1, the next id 2, and so on.
        /// </summary>
        private int _nextId;

        public RpcClient(ClientWebSocket socket)
        {
            _socket = socket;
        }

        public async Task<int> SendAsync(string method, JArray parms)
        {
            var id = ++_nextId;
            // Builds a JSON-RPC 2.0 request. ToString yields indented JSON, which still goes out
            // as one text message.
            var text = new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["params"] = parms }.ToString();
            // The byte array is sent as a single complete text message, with endOfMessage set to
            // true.
            await _socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            return id;
        }

        /// <summary>
        /// Reads packets until one matches, skipping the others; fails after ten seconds.
        /// </summary>
        public async Task<JObject> ReceiveAsync(Func<JObject, bool> match)
        {
            // The ten seconds cover the whole wait, including all skipped packets, not each read.
            // When the token fires, the pending receive throws and the test fails.
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                // A whole message must fit in 1 << 20 = 1,048,576 bytes.
                var buffer = new byte[1 << 20];
                while (true)
                {
                    var count = 0;
                    WebSocketReceiveResult result;
                    // A message may arrive in several fragments. Each read appends after the bytes
                    // already gathered, until EndOfMessage.
                    do
                    {
                        result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), timeout.Token);
                        count += result.Count;
                    } while (!result.EndOfMessage);
                    var packet = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
                    // Packets that don't match, such as notifications or replies to other ids, are
                    // dropped and can't be read by a later call.
                    if (match(packet)) return packet;
                }
            }
        }

        public async Task<JObject> CallAsync(string method, params JToken[] parms)
        {
            var id = await SendAsync(method, new JArray(parms));
            // The reply is matched by id. A notification has no id, so the (int?) cast gives null
            // and it never matches.
            return await ReceiveAsync(p => (int?)p["id"] == id);
        }

        public void Dispose()
        {
            _socket.Dispose();
        }
    }

    /// <summary>
    /// Links the name "host" used in [Collection("host")] to AppHost as a fixture shared by all
    /// tests in that collection.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<AppHost>
    {
    }
}
