/*
 * The packet serializer that the client connections use: the web client's JSON-RPC 2.0 text.
 */
namespace Com.Lego.Flipper.Windows.Rpc
{
    public interface IFlipperJsonRpcPacketSerializer : IJsonRpcPacketSerializer
    {
    }
}
