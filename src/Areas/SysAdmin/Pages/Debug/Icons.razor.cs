/*
 * Renders a debug page with one row for every value of the Blazorise IconName enum, showing the
 * drawn icon next to the value's name and its underlying integer.
 */
using System;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Debug
{
    [Route("/sys/debug/icons")]
    public class Icons : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Blazorise icons</h3>");

            // Each pass reuses sequence numbers 1 to 10, so every row has the same frame layout
            // and the renderer can match rows by position between renders.
            foreach (var iconName in Enum.GetValues<IconName>())
            {
                builder.OpenElement(1, "div");

                builder.OpenComponent<Icon>(2);
                builder.AddComponentParameter(3, "Name", iconName);
                builder.AddComponentParameter(4, "Class", "mr-2");
                builder.CloseComponent();

                builder.AddMarkupContent(5, "\r\n                    ");

                builder.OpenElement(6, "span");
                builder.AddContent(7, iconName.ToString());
                builder.AddContent(8, " (");
                builder.AddContent(9, (int)iconName);
                builder.AddContent(10, ")");
                builder.CloseElement();

                builder.CloseElement();
            }
        }
    }
}
