/*
 * Extends the front HTML service with a Blazor rendering of custom controls. The "Label" control
 * type becomes a DevLabel component, and every other type is handed to the base implementation.
 * The constructor only forwards its dependencies to the base class.
 */
using Elvavex.BlazorAdmin.Components.Front;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Routing;

namespace Elvavex.BlazorAdmin.Services
{
    public class BlazorFrontHtmlService : FrontHtmlService
    {
        public BlazorFrontHtmlService(INotifyChangeService<FrontSeo> seoService, HttpContextService httpContextService, CssBundlingService cssBundlingService, JsBundlingService jsBundlingService, INotifyChangeService<FrontScripts> frontScripts, INotifyChangeService<FrontStyles> frontStyles, Elvavex.Authentication.IElvavexAuthService authService, FrontRequestInfoService frontRequestInfoService, IStateManager stateManager, Elvavex.Web.Services.EditableService editableService) : base(seoService, httpContextService, cssBundlingService, jsBundlingService, frontScripts, frontStyles, authService, frontRequestInfoService, stateManager, editableService)
        {
        }

        public override RenderFragment CustomControl(string controlType, object parameters)
        {
            // RouteValueDictionary turns the anonymous parameters object into name/value pairs, so
            // new { Name = "title" } yields par["Name"] == "title".
            var par = new RouteValueDictionary(parameters);
            switch (controlType)
            {
                case "Label":
                    // A null parameters object, or a missing or empty Name, fails at once, before
                    // any fragment is built.
                    if (parameters == null || String.IsNullOrEmpty((string)par["Name"]))
                        throw new Exception("For label parameter Name must be defined.");

                    void render(RenderTreeBuilder builder)
                    {
                        builder.OpenComponent<DevLabel>(1);
                        builder.AddAttribute(2, nameof(DevLabel.Name), (string)par["Name"]!);
                        // Value is added only when it is a non-empty string, so without it the
                        // component keeps its own default.
                        if (!String.IsNullOrEmpty((string)par["Value"]!))
                            builder.AddAttribute(2, nameof(DevLabel.Value), (string)par["Value"]!);
                        builder.CloseComponent();
                    };
                    return render;

            }
            return base.CustomControl(controlType, parameters);
        }
    }
}
