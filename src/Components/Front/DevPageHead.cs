/*
 * Renders the page's full name as an h1 heading through DevPageTitle, and renders nothing when
 * Page is null.
 */
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Components.Front;

public class DevPageHead : ComponentBase
{
    [Parameter]
    public Page Page { get; set; }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null Page produces no output at all, rather than an empty heading.
        if (Page != null)
        {
            builder.OpenElement(0, "h1");
            builder.OpenComponent(1, typeof(DevPageTitle));
            builder.AddComponentParameter(2, "Name", Page.FullName);
            builder.CloseComponent(); // Zavřít komponentu DevPageTitle
            builder.CloseElement(); // Zavřít element
        }
    }
}
