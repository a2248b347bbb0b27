/*
 * Lists the form submissions of one form module. Each parameter set loads the FormPostedConfig for
 * the site and module and resolves its optional ContentType name to a CLR type. Rendering closes
 * PostedFormList over that type, falling back to FormPosted, and shows it under the config's
 * MenuTitle.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.BlazorAdmin.Components.Admin;
using Elvavex.Web;
using Elvavex.WebModules.Configs;
using System;
using Elvavex.Web.Services;
using Elvavex.Helpers;
using Elvavex.WebModules.Models;

namespace Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;

[AdminAuthorize]
[Route("/admin/forms/{SiteName}/{ModuleKey}")]
[Route("/admin/forms/{ModuleKey}")]
public class Forms : ComponentBase
{
    [Parameter]
    public string SiteName { get; set; }
    [Parameter]
    public string ModuleKey { get; set; }


    FormPostedConfig config;
    Type targetContentType;

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);
        // The "/admin/forms/{ModuleKey}" route has no SiteName, so "base" is used.
        if (string.IsNullOrEmpty(SiteName)) SiteName = "base";
        config = new FormPostedConfig { SiteName = SiteName, ModuleKey = ModuleKey }.AsActual();

        // vytahnout typ
        targetContentType = null;
        if (!string.IsNullOrEmpty(config.ContentType))
        {
            targetContentType = ReflectionHelper.FindType(config.ContentType, true); // vyhodi chybu, je-li chyba v nazvu typu
        }

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h3");
        builder.AddContent(1, config.MenuTitle);
        builder.CloseElement();
        builder.AddMarkupContent(2, "\r\n\r\n");
        builder.AddContent(3, render());
    }

    RenderFragment render() => builder =>
    {
        // The component type is known only at run time. MakeGenericType throws ArgumentException
        // if the resolved type does not satisfy PostedFormList's FormPosted and new() constraints.
        var gridType = typeof(PostedFormList<>).MakeGenericType(targetContentType ?? typeof(FormPosted));
        builder.OpenComponent(1, gridType);

        // AddAttribute with a runtime component type passes Config by name, so the name must match
        // the parameter on PostedFormList.
        builder.AddAttribute(2, "Config", config);
        builder.CloseComponent();
    };

}
