/*
 * Registers the client JSON-RPC API and accepts the web client's WebSocket connections. In
 * production one port carries both HTTP and WebSocket traffic, so a WebSocket request on any path
 * is taken; every other request goes on down the pipeline.
 */
using Com.Lego.Flipper.Windows.ClientRpc;
using Com.Lego.Flipper.Windows.Rpc;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Com.Lego.Flipper.Windows.ServiceConfiguration
{
    public static class ClientRpcServiceConfiguration
    {
        /// <summary>
        /// isEv3 is accepted as the other Add... methods take their flags; this program has no
        /// use for it.
        /// </summary>
        public static IServiceCollection AddClientRpcApi(this IServiceCollection services, bool useDetailedLogging, bool isEv3)
        {
            return services
                .AddSingleton<IClientRpcConnectionFactory, DefaultClientRpcConnectionFactory>()
                .AddSingleton<DefaultClientRpcApi>()
                .AddSingleton<IClientRpcApi>(sp => sp.GetService<DefaultClientRpcApi>())
                .AddSingleton<IClientRpcRequestHandler>(sp => sp.GetService<DefaultClientRpcApi>())
                .AddSingleton<IJsonRpcPacketFactory, DefaultJsonRpcPacketFactory>()
                .AddSingleton<IFlipperJsonRpcPacketSerializer, FlipperJsonRpcPacketSerializer>()
                .AddSingleton<IJsonRpcPacketInspector>(sp => new LoggingJsonRpcPacketInspector(sp.GetService<ILogger<LoggingJsonRpcPacketInspector>>(), useDetailedLogging));
        }

        public static IApplicationBuilder UseClientRpcApi(this IApplicationBuilder app)
        {
            var connectionFactory = app.ApplicationServices.GetService<IClientRpcConnectionFactory>();
            var clientRpcApi = app.ApplicationServices.GetService<IClientRpcApi>();
            return app.Use(async (context, next) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    await next();
                    return;
                }
                using (var socket = await context.WebSockets.AcceptWebSocketAsync())
                {
                    var connection = connectionFactory.CreateConnection(socket);
                    clientRpcApi.AddConnection(connection);
                    try
                    {
                        await connection.Run();
                    }
                    finally
                    {
                        clientRpcApi.RemoveConnection(connection);
                    }
                }
            });
        }
    }
}
