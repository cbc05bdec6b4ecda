/*
 * Builds the packets that the host sends to the web client.
 */
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Rpc
{
    public interface IJsonRpcPacketFactory
    {
        IJsonRpcPacket CreateNotification(string method, JArray parms);
        IJsonRpcPacket CreateResponse(IJsonRpcPacket request, JArray result);
        IJsonRpcPacket CreateError(IJsonRpcPacket request, int code, string message, JArray data);
    }
}
