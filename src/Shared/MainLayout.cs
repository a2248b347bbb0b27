using Elvavex.BlazorAdmin.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Shared
{
    /// <summary>
    /// Layout of the dev admin pages (/adminapp, /systeminfo): the menu by the app state, the head
    /// menu with the progress indicator, then the page.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sidebar");
            builder.OpenComponent<DevSidebar>(2);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "main");
            builder.OpenComponent<DevHeadMenu>(5);
            builder.CloseComponent();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "content px-4");
            builder.AddContent(8, Body);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
