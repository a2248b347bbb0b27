/*
 * A routed start page in the main layout that shows a heading and a button wired to addButton.
 * Because the EventCallback is created with this component as receiver, the component re-renders
 * after each click.
 */
using Elvavex.BlazorAdmin.Components.Editable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazorise;
using Elvavex.BlazorAdmin.Components;

namespace Elvavex.BlazorAdmin.Pages
{
    [Route("/adminapp")]
    [Layout(typeof(Shared.MainLayout))]
    public class Home : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Home AAA</h3>\r\n\r\n");
            builder.OpenElement(1, "button");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, addButton));
            builder.AddContent(3, "Add btn");
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        protected void addButton()
        {

        }

    }
}
