/*
 * One web client's JSON-RPC connection: Run reads its requests until it closes, and the send
 * methods answer it or notify it.
 */
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.Rpc;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.ClientRpc
{
    public interface IClientRpcConnection
    {
        Task Run();
        Task SendNotificationAsync(string method, params JToken[] parms);
        Task SendResponseAsync(IJsonRpcPacket request, params JToken[] parms);
        Task SendErrorAsync(IJsonRpcPacket request, string errorMessage, params JToken[] parms);
    }
}
