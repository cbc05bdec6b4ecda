/*
 * Logs the direction, method and id of each packet, only when detailed logging is on.
 */
using Microsoft.Extensions.Logging;

namespace Com.Lego.Flipper.Windows.Rpc
{
    /// <summary>
    /// Both hooks go through one private method, so received and sent packets are logged in the
    /// same format and differ only by the "Rx" or "Tx" label.
    /// </summary>
    public class LoggingJsonRpcPacketInspector : IJsonRpcPacketInspector
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Fixed at construction. When it is false, every Inspect call does nothing and no packet
        /// is formatted.
        /// </summary>
        private readonly bool _useDetailedLogging;

        public LoggingJsonRpcPacketInspector(ILogger<LoggingJsonRpcPacketInspector> logger, bool useDetailedLogging)
        {
            _logger = logger;
            _useDetailedLogging = useDetailedLogging;
        }

        private void Inspect(string direction, IJsonRpcPacket packet)
        {
            if (_useDetailedLogging)
            {
                // A notification has no Id, so a null Id prints as an empty value after "id=".
                _logger.LogDebug($"{direction} method={packet.Method} id={packet.Id}");
            }
        }

        public void InspectRx(IJsonRpcPacket packet)
        {
            Inspect("Rx", packet);
        }

        public void InspectTx(IJsonRpcPacket packet)
        {
            Inspect("Tx", packet);
        }
    }
}
