/*
 * Registers the project file filter and the project service.
 */
using Com.Lego.Flipper.Windows.Projects;
using Microsoft.Extensions.DependencyInjection;

namespace Com.Lego.Flipper.Windows.ServiceConfiguration
{
    public static class ProjectServiceConfiguration
    {
        public static IServiceCollection AddProjectService(this IServiceCollection services)
        {
            // DefaultProjectService is registered once as its concrete type, and IProjectService
            // resolves to that same instance. UIServiceConfiguration's IFileDropHandler does the
            // same, so dropped files and getFilesToOpen share one queue.
            return services
                .AddSingleton<IProjectFileFilter, DefaultProjectFileFilter>()
                .AddSingleton<DefaultProjectService>()
                .AddSingleton<IProjectService>(sp => sp.GetService<DefaultProjectService>());
        }
    }
}
