/*
 * Plain JSON-RPC packet, filled by the packet factory and the serializer.
 */
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Rpc
{
    public class JsonRpcPacket : IJsonRpcPacket
    {
        public JToken Id { get; set; }
        public string Method { get; set; }
        public JToken Params { get; set; }
        public JToken Result { get; set; }
        public JToken Error { get; set; }
    }
}
