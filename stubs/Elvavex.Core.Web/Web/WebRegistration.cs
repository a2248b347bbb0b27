// Stand-in for the framework: registers the web part's services (front request, SEO, admin pages, sidebar, grid, page items).
using Elvavex.Common;
using Elvavex.Web.Services;
using Elvavex.Web.Services.DynamicPage;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex
{
    public static partial class CoreWebServiceCollectionExtensions
    {
        static partial void addWeb(IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            services.AddScoped(typeof(KeyDependencyFactory<,>));
            services.AddScoped(typeof(INotifyChangeService<>), typeof(NotifyChangeService<>));
            services.AddScoped<HttpContextService>();
            services.AddScoped<FrontRequestInfoService>();
            services.AddScoped<FrontHtmlService>();
            services.AddSingleton<CssBundlingService>();
            services.AddSingleton<JsBundlingService>();
            services.AddScoped<AdminPageService>();
            services.AddScoped<SidebarService>();
            services.AddScoped<ISidebarItemService, AdminSidebarItems>();
            services.AddScoped<ISidebarItemService, FormSidebarItems>();
            services.AddScoped<JavascriptService>();
            services.AddSingleton<HtmlEditorService>();
            services.AddScoped<WebRazorHelper>();
            services.AddScoped<DevGridService>();
            services.AddScoped<PageItemFactory>();
        }
    }
}
