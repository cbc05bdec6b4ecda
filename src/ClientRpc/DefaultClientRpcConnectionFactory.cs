/*
 * Wraps each accepted WebSocket in a connection that relays JSON-RPC between the web client and
 * the request handler. Run reads whole messages into a reused 16 MiB buffer and decodes them as
 * UTF-8. It deserializes each message into a packet, passes it to the inspector, then hands it to
 * the handler without waiting. The handler answers through the connection's send methods, which
 * build packets with the factory, inspect them and serialize them. A close frame ends the loop
 * quietly, and any exception ends it with a warning.
 */
using Microsoft.Extensions.Logging;

using Com.Lego.Flipper.Windows.Rpc;

using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.ClientRpc
{
    internal class DefaultClientRpcConnectionFactory : IClientRpcConnectionFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly IClientRpcRequestHandler _requestHandler;
        private readonly IJsonRpcPacketFactory _packetFactory;
        private readonly IJsonRpcPacketSerializer _packetSerializer;
        private readonly IJsonRpcPacketInspector _packetInspector;

        public DefaultClientRpcConnectionFactory(
            ILoggerFactory loggerFactory,
            IClientRpcRequestHandler requestHandler,
            IJsonRpcPacketFactory packetFactory,
            IFlipperJsonRpcPacketSerializer packetSerializer,
            IJsonRpcPacketInspector packetInspector)
        {
            _loggerFactory = loggerFactory;
            _requestHandler = requestHandler;
            _packetFactory = packetFactory;
            _packetSerializer = packetSerializer;
            _packetInspector = packetInspector;
        }

        public IClientRpcConnection CreateConnection(WebSocket socket)
        {
            // Every connection shares the same handler, factory, serializer and inspector; only
            // the socket belongs to it alone.
            return new Connection(_loggerFactory, _requestHandler, _packetFactory, _packetSerializer, _packetInspector, socket);
        }

        private class Connection : IClientRpcConnection
        {
            private readonly ILogger _logger;
            private readonly IJsonRpcPacketSerializer _rpcSerializer;
            private readonly IJsonRpcPacketInspector _packetInspector;
            private readonly IClientRpcRequestHandler _requestHandler;
            private readonly IJsonRpcPacketFactory _packetFactory;
            private readonly WebSocket _socket;
            private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

            public Connection(ILoggerFactory loggerFactory, IClientRpcRequestHandler requestHandler, IJsonRpcPacketFactory packetFactory, IJsonRpcPacketSerializer rpcSerializer, IJsonRpcPacketInspector packetInspector, WebSocket socket)
            {
                // Logs under the factory's category.
                _logger = loggerFactory.CreateLogger<DefaultClientRpcConnectionFactory>();
                _rpcSerializer = rpcSerializer;
                _packetInspector = packetInspector;
                _requestHandler = requestHandler;
                _packetFactory = packetFactory;
                _socket = socket;
            }

            public async Task Run()
            {
                try
                {
                    _logger.LogInformation($"WebSocket connected");
                    await DoRun();
                }
                catch (System.Exception ex)
                {
                    _logger.LogWarning(ex, $"WebSocket died badly");
                }
            }

            private async Task<int> ReadFromSocketAsync(byte[] buffer, CancellationToken token)
            {
                int totalReadBytes = 0;
                WebSocketReceiveResult result;
                do {
                    // Each frame lands right after the previous one, so a message split into
                    // frames of 4000 and 96 bytes returns 4096.
                    var segment = new ArraySegment<byte>(buffer, totalReadBytes, buffer.Length - totalReadBytes);
                    result = await _socket.ReceiveAsync(segment, token);
                    if (result.MessageType == WebSocketMessageType.Close) {
                        // -1 signals a close frame to DoRun and is distinct from an empty message,
                        // which returns 0.
                        return -1;
                    }
                    totalReadBytes += result.Count;
                }
                while (!result.EndOfMessage);
                return totalReadBytes;
            }

            private async Task DoRun()
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                // Allocated once per connection and reused; each message overwrites it from the
                // start.
                byte[] buffer = new byte[1024*1024*16];
                while (true)
                {                    
                    var totalReadBytes = await ReadFromSocketAsync(buffer, cts.Token);
                    if (totalReadBytes < 0)
                    {
                        _logger.LogInformation($"Web closed socket connection");
                        break;
                    }
                    else
                    {
                        // Only this message's bytes are decoded, so leftovers from a longer
                        // earlier message are ignored.
                        string jsonStr = UTF8Encoding.UTF8.GetString(buffer, 0, totalReadBytes);
                        var pkg = _rpcSerializer.Deserialize(jsonStr);
                        _packetInspector.InspectRx(pkg);
                        // Not awaited, so reading resumes at once. Several requests may therefore
                        // be handled at the same time, each replying through this connection.
                        _requestHandler.HandleRequestAsync(this, pkg);
                    }
                }
            }

            private async Task SendAsync(string reqStr)
            {
                // Handlers run concurrently, so sends take turns: a WebSocket allows one at a time.
                await _sendLock.WaitAsync();
                try
                {
                    // Messages to a socket that is no longer open are dropped without error.
                    if (_socket.State == WebSocketState.Open)
                    {
                        var resultData = new ArraySegment<byte>(UTF8Encoding.UTF8.GetBytes(reqStr));
                        // The whole text goes out as a single frame with end-of-message set.
                        await _socket.SendAsync(resultData, WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
                finally
                {
                    _sendLock.Release();
                }
            }

            private async Task SendAsync(IJsonRpcPacket pkg)
            {
                // Outgoing packets are inspected before serialization, mirroring InspectRx on the
                // read side.
                _packetInspector.InspectTx(pkg);
                await SendAsync(_rpcSerializer.Serialize(pkg));
            }

            public Task SendNotificationAsync(string method, params JToken[] parms)
            {
                // The arguments become a positional JSON array; with no arguments, an empty JArray
                // is passed.
                return SendAsync(_packetFactory.CreateNotification(method, new JArray(parms)));
            }

            public Task SendResponseAsync(IJsonRpcPacket request, params JToken[] parms)
            {
                return SendAsync(_packetFactory.CreateResponse(request, new JArray(parms)));
            }

            public Task SendErrorAsync(IJsonRpcPacket request, string errorMessage, params JToken[] parms)
            {
                // The error code passed to the factory is always 0.
                return SendAsync(_packetFactory.CreateError(request, 0, errorMessage, new JArray(parms)));
            }
        }
    }
}
