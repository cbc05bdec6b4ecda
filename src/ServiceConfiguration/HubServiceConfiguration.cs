/*
 * The hub service's registration. This program holds no hub code and none of its jobs reaches a
 * hub, so both methods return what they are given.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Com.Lego.Flipper.Windows.ServiceConfiguration
{
    public static class HubServiceConfiguration
    {
        public static IServiceCollection AddHubService(this IServiceCollection services, bool isEv3)
        {
            return services;
        }

        public static IApplicationBuilder UseHubService(this IApplicationBuilder app)
        {
            return app;
        }
    }
}
