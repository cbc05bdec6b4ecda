/*
 * Writes packets as JSON-RPC 2.0 objects, {"jsonrpc": "2.0", "id", "method", "params", "result",
 * "error"}, leaving out the members a packet does not carry, and reads them back.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Rpc
{
    public class FlipperJsonRpcPacketSerializer : IFlipperJsonRpcPacketSerializer
    {
        public string Serialize(IJsonRpcPacket packet)
        {
            // A null packet member is stored here as a JSON null value, which the loop below then
            // removes.
            var obj = new JObject
            {
                ["jsonrpc"] = "2.0",
                ["id"] = packet.Id,
                ["method"] = packet.Method,
                ["params"] = packet.Params,
                ["result"] = packet.Result,
                ["error"] = packet.Error
            };
            // ToList copies the properties before any is removed, because removing while
            // enumerating Properties() would fail. A response {Id = 1, Result = [...]} thus
            // becomes {"jsonrpc":"2.0","id":1,"result":[...]}.
            foreach (var empty in obj.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList())
            {
                empty.Remove();
            }
            // Formatting.None writes the packet on a single line with no whitespace.
            return obj.ToString(Formatting.None);
        }

        public IJsonRpcPacket Deserialize(string text)
        {
            // JObject.Parse throws on text that is not a JSON object. Members missing from the
            // text come back null, and "jsonrpc" is not read.
            var obj = JObject.Parse(text);
            return new JsonRpcPacket
            {
                Id = obj["id"],
                Method = (string)obj["method"],
                Params = obj["params"],
                Result = obj["result"],
                Error = obj["error"]
            };
        }
    }
}
