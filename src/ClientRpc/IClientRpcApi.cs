/*
 * The methods that the host's services offer to the web client, and the connected clients that
 * notifications go to.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.ClientRpc
{
    public interface IClientRpcApi
    {
        void AddMethod(string method, Func<JArray, Task<JToken[]>> handler);
        void AddConnection(IClientRpcConnection connection);
        void RemoveConnection(IClientRpcConnection connection);
        void Notify(string method, params JToken[] parms);
    }
}
