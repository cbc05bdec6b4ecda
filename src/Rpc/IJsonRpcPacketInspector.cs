/*
 * Sees every packet that a client connection receives (Rx) or sends (Tx).
 */
namespace Com.Lego.Flipper.Windows.Rpc
{
    public interface IJsonRpcPacketInspector
    {
        void InspectRx(IJsonRpcPacket packet);
        void InspectTx(IJsonRpcPacket packet);
    }
}
