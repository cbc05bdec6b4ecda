/*
 * Wraps an accepted WebSocket in a client JSON-RPC connection.
 */
using System.Net.WebSockets;

namespace Com.Lego.Flipper.Windows.ClientRpc
{
    public interface IClientRpcConnectionFactory
    {
        IClientRpcConnection CreateConnection(WebSocket socket);
    }
}
