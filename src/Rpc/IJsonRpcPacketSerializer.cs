/*
 * Turns packets into text and back.
 */
namespace Com.Lego.Flipper.Windows.Rpc
{
    public interface IJsonRpcPacketSerializer
    {
        string Serialize(IJsonRpcPacket packet);
        IJsonRpcPacket Deserialize(string text);
    }
}
