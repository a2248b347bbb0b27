// Stand-in for the framework: registration of the data services (settings, persistence, content, users).
using Elvavex.Authentication;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Elvavex
{
    public static partial class CoreWebServiceCollectionExtensions
    {
        static partial void addData(IServiceCollection services, IConfiguration configuration)
        {
            Environment.Configure(configuration);

            services.AddHttpContextAccessor();
            services.AddTransient(typeof(IPersistableService<>), typeof(PersistableService<>));
            services.AddSingleton<SiteManager>();
            services.AddSingleton<IPageManager, PageManager>();
            services.AddSingleton<MenuManager>();
            services.AddSingleton<RepositoryService>();
            services.AddSingleton<MessageService>();
            services.AddSingleton<ReportService>();
            services.AddSingleton<TranslationService>();
            services.AddSingleton<ImageService>();
            services.AddSingleton<FileService>();

            services.AddDbContext<AccountDbContext>(o => o.UseSqlite("Data Source=" + AccountDbContext.DatabasePath));
            services.AddIdentity<AccountUser, IdentityRole>(o =>
                {
                    o.Password.RequireNonAlphanumeric = false;
                    o.Password.RequireUppercase = false;
                    o.Password.RequiredLength = 6;
                })
                .AddEntityFrameworkStores<AccountDbContext>()
                .AddDefaultTokenProviders();
            services.AddScoped<IElvavexAuthService, ElvavexAuthService>();

            services.AddSingleton<IDataInitializer, DataInitializer>();
            services.TryAddEnumerable(ServiceDescriptor.Transient<IStartupFilter, EnvironmentStartupFilter>());
        }
    }

    /// <summary>Prepares the data folder at start: the accounts database, the two admin roles, the "base" site and repository.</summary>
    internal class DataInitializer : IDataInitializer
    {
        public void Initialize(IServiceProvider services)
        {
            using var scope = services.CreateScope();
            scope.ServiceProvider.GetRequiredService<AccountDbContext>().Database.EnsureCreated();
            var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
            foreach (var role in new[] { AuthHelper.WebAdminRole, AuthHelper.SystemAdminRole })
                if (!AsyncHelper.AsyncResult(roles.RoleExistsAsync(role)))
                    AsyncHelper.AsyncResult(roles.CreateAsync(new IdentityRole(role)));
            if (new Site("base").AsActual(false) == null) new Site("base") { DisplayName = "Base" }.Save();
            if (new Repository("base").AsActual(false) == null) new Repository("base").Save();
        }
    }

    /// <summary>Hands the web host's root services to <see cref="Environment.Init"/> when the pipeline is built.</summary>
    internal class EnvironmentStartupFilter : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            Environment.Init(app.ApplicationServices);
            next(app);
        };
    }
}
