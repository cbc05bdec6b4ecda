/*
 * Keeps the method table and the connected clients. A request for a known method is answered with
 * the handler's result; an unknown method or a handler that throws is answered with an error.
 * Nobody awaits a request's task, so every failure ends here in the log. Notify sends one
 * notification to every connected client, one after the other.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.Rpc;
using Com.Lego.Flipper.Windows.Util;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.ClientRpc
{
    public class DefaultClientRpcApi : IClientRpcApi, IClientRpcRequestHandler
    {
        private readonly ILogger _logger;
        private readonly ConcurrentDictionary<string, Func<JArray, Task<JToken[]>>> _methods = new ConcurrentDictionary<string, Func<JArray, Task<JToken[]>>>();
        private readonly IObserverableHelper<IClientRpcConnection> _connections;

        public DefaultClientRpcApi(ILogger<DefaultClientRpcApi> logger, IObserverableHelperFactory observerableHelperFactory)
        {
            _logger = logger;
            _connections = observerableHelperFactory.Create<IClientRpcConnection>();
        }

        public void AddMethod(string method, Func<JArray, Task<JToken[]>> handler)
        {
            _methods[method] = handler;
        }

        public void AddConnection(IClientRpcConnection connection)
        {
            _connections.Add(connection);
        }

        public void RemoveConnection(IClientRpcConnection connection)
        {
            _connections.Remove(connection);
        }

        public void Notify(string method, params JToken[] parms)
        {
            _connections.Notify(c => c.SendNotificationAsync(method, parms).GetAwaiter().GetResult());
        }

        public async Task HandleRequestAsync(IClientRpcConnection connection, IJsonRpcPacket request)
        {
            try
            {
                JToken[] result;
                try
                {
                    if (request.Method == null || !_methods.TryGetValue(request.Method, out var handler))
                    {
                        throw new InvalidOperationException($"Unknown method {request.Method}");
                    }
                    result = await handler(request.Params as JArray ?? new JArray());
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, $"Request {request.Method} failed");
                    await connection.SendErrorAsync(request, ex.Message);
                    return;
                }
                await connection.SendResponseAsync(request, result);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"Failed to answer {request.Method}");
            }
        }
    }
}
