/*
 * Connects the window to the host: files dropped on it go to the project service, and the web
 * client takes the files to open with getFilesToOpen.
 */
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.ClientRpc;
using Com.Lego.Flipper.Windows.Projects;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Com.Lego.Flipper.Windows.ServiceConfiguration
{
    public static class UIServiceConfiguration
    {
        public static IServiceCollection AddUIService(this IServiceCollection services)
        {
            return services.AddSingleton<IFileDropHandler>(sp => sp.GetService<DefaultProjectService>());
        }

        public static IApplicationBuilder UseUIService(this IApplicationBuilder app)
        {
            var projectService = app.ApplicationServices.GetService<IProjectService>();
            app.ApplicationServices.GetService<IClientRpcApi>().AddMethod("getFilesToOpen", parms => Task.FromResult(projectService.GetFilesToOpen()));
            return app;
        }
    }
}
