// Stand-in for the framework: registration of the editing part (dialog support, editable service, editables, state).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Elvavex.Web;
using Elvavex.Sites;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Models;
using Elvavex.Web.Services.State;

namespace Elvavex
{
    public static partial class CoreWebServiceCollectionExtensions
    {
        static partial void addEditing(IServiceCollection services)
        {
            services.TryAddSingleton<IExceptionNotificationService, ExceptionNotificationService>();
            services.TryAddSingleton<EditableServiceOptions>();
            services.TryAddScoped<EditableService>();

            services.TryAddTransient<IEditable<Site>, SiteEditable>();
            services.TryAddTransient<IEditable<Page>, PageEditable>();
            services.TryAddTransient<IEditable<DynamicPageItem>, DynamicPageItemEditable>();
            services.TryAddTransient<IEditable<MailConfig>, MailConfigEditable>();
            services.TryAddTransient<IEditable<ReportConfig>, ReportConfigEditable>();
            services.TryAddTransient<IEditable<Message>, MessageEditable>();
            services.TryAddTransient<IEditable<FormPosted>, FormPostedEditable>();
            services.TryAddTransient<IEditable<Menu>, MenuEditable>();
            services.TryAddTransient<IEditable<Language>, LanguageEditable>();
            services.TryAddTransient<IEditable<Elvavex.WebModules.Configs.FormPostedConfig>, FormPostedConfigEditable>();
            services.TryAddTransient<IEditable<FrontSeo>, FrontSeoEditable>();

            services.AddHttpContextAccessor();
            services.TryAddScoped<SessionStateService>();
            services.TryAddScoped<IStateManager, StateManager>();
            services.TryAddScoped(typeof(IStateStore<>), typeof(StateStore<>));
        }
    }
}
