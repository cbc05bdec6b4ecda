/*
 * Builds notifications, responses and errors. A response and an error carry the id of the
 * request they answer; an error holds its code, message and data in one object.
 */
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Rpc
{
    public class DefaultJsonRpcPacketFactory : IJsonRpcPacketFactory
    {
        public IJsonRpcPacket CreateNotification(string method, JArray parms)
        {
            return new JsonRpcPacket { Method = method, Params = parms };
        }

        public IJsonRpcPacket CreateResponse(IJsonRpcPacket request, JArray result)
        {
            return new JsonRpcPacket { Id = request.Id, Result = result };
        }

        public IJsonRpcPacket CreateError(IJsonRpcPacket request, int code, string message, JArray data)
        {
            return new JsonRpcPacket
            {
                Id = request.Id,
                Error = new JObject
                {
                    ["code"] = code,
                    ["message"] = message,
                    ["data"] = data
                }
            };
        }
    }
}
