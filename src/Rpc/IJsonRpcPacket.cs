/*
 * One JSON-RPC 2.0 packet: a request or notification (Method, Params), a response (Result) or an
 * error (Error). Members that a packet does not carry are null.
 */
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Rpc
{
    public interface IJsonRpcPacket
    {
        JToken Id { get; }
        string Method { get; }
        JToken Params { get; }
        JToken Result { get; }
        JToken Error { get; }
    }
}
