/*
 * Answers the requests that arrive on a client connection.
 */
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.Rpc;

namespace Com.Lego.Flipper.Windows.ClientRpc
{
    public interface IClientRpcRequestHandler
    {
        Task HandleRequestAsync(IClientRpcConnection connection, IJsonRpcPacket request);
    }
}
