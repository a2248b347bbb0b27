/*
 * A routed test page with one Blazorise button that opens an input modal through the injected
 * modal service. The result callback stores the returned result and value in a field and requests
 * a re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using Blazorise;
using Elvavex.Web;
using Elvavex.BlazorAdmin.Components;

namespace Elvavex.BlazorAdmin.Pages
{
    [Route("/adminapp/test")]
    [Layout(typeof(Shared.MainLayout))]
    public class Test : ComponentBase
    {
        [Inject] IModalService modalService { get; set; } = null;

        private string value = "none";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Test</h3>\r\n\r\n");
            builder.OpenComponent<Button>(1);
            builder.AddComponentParameter(2, "Clicked", EventCallback.Factory.Create(this, click));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, "Test input")));
            builder.CloseComponent();
        }

        protected async Task click()
        {
            await modalService.ShowInputAsync("test", "string", async (r, v) =>
            {
                value = $"Result: {r} value: {v}";
                // The callback may run outside the renderer's context, so StateHasChanged is
                // dispatched through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            }, async opts =>
            {
               // The second delegate receives the options and returns the fixed string "xxx".
               return await Task.FromResult("xxx");
            });
        }


    }

    public class _Imports
    {

        protected void Execute()
        {
        }
    }


}
