/*
 * Renders the fixed markup of the Blazor reconnect dialog, with Czech messages for a reconnect
 * attempt and for a lost connection. After every render it passes the render on to the state
 * manager, and on the first render of each instance it asks the JavaScript service to rerun the
 * app load.
 */
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components
{
    public class DevBlazorReconnect : ComponentBase
    {
        [Inject]
        private IStateManager stateManager { get; set; } = null;
        [Inject]
        private JavascriptService javascriptService { get; set;}
        private bool appLoaded = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The id components-reconnect-modal is the element Blazor Server's default reconnect
            // handler looks for and toggles classes on. The inner divs hold the text shown while
            // reconnecting and after failure or rejection.
            builder.AddMarkupContent(0,
                "<div id=\"components-reconnect-modal\" class=\"blazor-reconnect-modal components-reconnect-hide force-hide\">" +
                "<div class=\"show\"><p class=\"bg-info\">\r\n            Pokouším se připojit k serveru...\r\n        </p></div>\r\n    " +
                "<div class=\"failed rejected\"><p class=\"bg-warning\">\r\n            Připojení k serveru bylo ztraceno. Vyčkejte na znovuobnovení stránky, nebo ji obnovte ručně.\r\n        </p></div>" +
                "</div>");
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Every render, first or not, is forwarded, and the first-render flag is passed
            // through unchanged.
            await stateManager.AfterRenderAsync(firstRender);

            // appLoaded is per instance, so RerunAppload runs once after this component's first
            // render and never again for it.
            if (!appLoaded)
            {
                appLoaded = true;
                await javascriptService.RerunAppload();
            }
        }
    }
}
