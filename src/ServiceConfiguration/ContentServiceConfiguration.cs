/*
 * Registers the copy of prepacked content into the user's content folder.
 */
using Com.Lego.Flipper.Windows.Content;
using Microsoft.Extensions.DependencyInjection;

namespace Com.Lego.Flipper.Windows.ServiceConfiguration
{
    public static class ContentServiceConfiguration
    {
        public static IServiceCollection AddContentService(this IServiceCollection services)
        {
            return services.AddSingleton<IPrepackedContentSynchronizer, DefaultPrepackedContentSynchronizer>();
        }
    }
}
