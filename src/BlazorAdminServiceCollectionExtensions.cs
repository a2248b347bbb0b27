/*
 * Adds the admin's services to the dependency-injection container, each as scoped, so every scope
 * (a Blazor circuit or a request) gets its own instances. Several registrations resolve a base
 * type or interface through a concrete registration, so both types give one shared instance per
 * scope. The call also sets the static NavigationResolver.RootUrl, which holds for the whole
 * process, and returns the same collection so calls can be chained.
 */
using Elvavex.BlazorAdmin.Models;
using Elvavex.BlazorAdmin.Models.Auth;
using Elvavex.BlazorAdmin.Services;
using Elvavex.BlazorAdmin.Services.DynamicPage;
using Elvavex.BlazorAdmin.State;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Elvavex.BlazorAdmin
{
    /// <summary>
    /// The start of the admin: registers its own services over the framework's.
    /// </summary>
    public static class BlazorAdminServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazorAdmin(this IServiceCollection services)
        {
            // The dev admin pages live under /adminapp/.
            NavigationResolver.RootUrl = "/adminapp/";
            // When a service type is registered more than once, the container resolves the last
            // registration, so these only take the place of the framework's if this runs after the
            // framework registers the same types.
            services.AddScoped<IAdminService, AdminService>();
            services.AddScoped<ModalService>();
            // Resolving through the concrete registration makes IModalService and ModalService the
            // same instance within a scope; mapping the interface straight to the class would
            // create a second one.
            services.AddScoped<IModalService>(sp => sp.GetRequiredService<ModalService>());
            services.AddScoped<Services.EditableService>();
            // Code that asks for the framework's EditableService gets the admin's EditableService
            // registered above, the same instance within the scope.
            services.AddScoped<Web.Services.EditableService>(sp => sp.GetRequiredService<Services.EditableService>());
            services.AddScoped<IFileManagerService, FileManagerService>();
            services.AddScoped<IDragDropService, DragDropService>();
            services.AddScoped<UserAdminService>();
            // The HeadNavItems object is read from the store's current AppState when first
            // resolved in a scope and kept for that scope; this needs an IStateStore<AppState> in
            // the container.
            services.AddScoped(sp => sp.GetRequiredService<IStateStore<AppState>>().State.HeadNavItems);
            services.AddScoped<NavigationResolver>();
            services.AddScoped<AdminPageService, BlazorAdminPageService>();
            services.AddScoped<FrontHtmlService, BlazorFrontHtmlService>();
            services.AddScoped<Web.Services.DynamicPage.PageItemFactory, Services.DynamicPage.PageItemFactory>();
            services.AddScoped<MultiObjectEditableService>();
            services.AddScoped<ICustomEditableControl>(sp => sp.GetRequiredService<MultiObjectEditableService>());
            services.AddScoped<IStateReducer<AppState>, AppStateReducer>();
            services.AddScoped<IStateReducer<ProgressState>, ProgressReducer>();
            services.AddScoped<IEditable<UserModel>, UserModelEditable>();
            HtmlBlockItemService.Register(services);
            return services;
        }
    }
}
