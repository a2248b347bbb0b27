// Stand-in for the framework: the one registration call for the whole stand-in.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex
{
    public static partial class CoreWebServiceCollectionExtensions
    {
        /// <summary>Registers every service of the framework stand-in; settings come from the configuration.</summary>
        public static IServiceCollection AddElvavexCore(this IServiceCollection services, IConfiguration configuration)
        {
            addData(services, configuration);
            addEditing(services);
            addWeb(services);
            return services;
        }

        static partial void addData(IServiceCollection services, IConfiguration configuration);
        static partial void addEditing(IServiceCollection services);
        static partial void addWeb(IServiceCollection services);
    }
}
