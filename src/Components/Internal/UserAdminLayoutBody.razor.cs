/*
 * Renders the admin layout body in a fixed order: a div hosting the modal component, then the
 * reconnect component, then an app element containing AdminApp. AdminApp receives the FrontInfo
 * parameter unchanged and the session key read from the injected SessionStateService.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.Web.Services;
using System.Timers;
using Elvavex.BlazorAdmin.Areas.UserAdmin;
using Elvavex.Web.Services.State;

namespace Elvavex.BlazorAdmin.Components.Internal
{
    public class _UserAdminLayoutBody : ComponentBase
    {
        /// <summary>
        /// Informace o front requestu
        /// </summary>
        [Parameter]
        public FrontRequestInfo? FrontInfo { get; set; }

        /// <summary>
        /// Stav session
        /// </summary>
        [Inject]
        private SessionStateService session { get; set; } = default!;

        /// <summary>
        /// Vykreslení modálního okna, obnovy spojení a aplikace
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "blazor-modal");
            builder.OpenComponent<DevModal>(2);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenComponent<DevBlazorReconnect>(4);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n\r\n\r\n\r\n");
            builder.OpenElement(6, "app");
            builder.OpenComponent<AdminApp>(7);
            // GetSessionKey is called on every render, so AdminApp gets whatever the service
            // returns at that moment. A changed key reaches AdminApp only when this component
            // renders again.
            builder.AddComponentParameter(8, "SessionKey", session.GetSessionKey());
            builder.AddComponentParameter(9, "FrontInfo", FrontInfo);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
