/*
 * Renders the header block that shows who is signed in. A right-aligned div wraps an AuthorizeView
 * whose Authorized and NotAuthorized templates are the two private render methods, so the
 * authentication state supplied by the framework decides which one runs. The signed-in branch
 * reads the username from the injected auth service at render time and adds a form that posts to
 * /auth/logout. The other branch writes a fixed markup label.
 */
using Blazorise;
using Elvavex.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Components.Auth
{
    /// <summary>
    /// Informace o přihlášení uživatele
    /// </summary>
    public class LoginInfo : ComponentBase
    {
        /// <summary>
        /// Reference na autentizační službu
        /// </summary>
        [Inject]
        private IElvavexAuthService authService { get; set; } = default!;

        /// <summary>
        /// Vykreslení informace o přihlášeném uživateli
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "loged-user-info d-flex justify-content-end");
            builder.OpenComponent<AuthorizeView>(2);
            // The lambda ignores the AuthenticationState context and returns the method group,
            // which converts to a RenderFragment. The explicit cast is needed because AddAttribute
            // takes object, so the compiler has no delegate type to infer.
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => renderAuthorized));
            builder.AddAttribute(4, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => renderNotAuthorized));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Jméno přihlášeného uživatele a tlačítko pro odhlášení
        /// </summary>
        private void renderAuthorized(RenderTreeBuilder builder)
        {
            // Sequence numbers restart at 0 because this method runs as its own fragment with its
            // own builder frame. Each call must keep the same number so the diff matches frames
            // between renders.
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", "javascript:void(0);");
            builder.AddAttribute(2, "class", "nav-link");
            // The username is fetched from the service on every render and is not cached here.
            builder.AddContent(3, authService.LoggedUsername());
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n            ");
            // Logout is a plain HTML form POST, not a Blazor event handler, so submitting it makes
            // the browser navigate to the endpoint.
            builder.OpenElement(5, "form");
            builder.AddAttribute(6, "method", "post");
            builder.AddAttribute(7, "action", "/auth/logout");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "submit");
            builder.AddAttribute(10, "class", "nav-link btn btn-link");
            builder.AddAttribute(11, "title", "Odhlásit");
            // The button's only content is the icon; the title attribute set above is its visible
            // tooltip text.
            builder.OpenComponent<Icon>(12);
            builder.AddComponentParameter(13, "Name", IconName.SignOutAlt);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Informace o nepřihlášeném uživateli
        /// </summary>
        private void renderNotAuthorized(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<span class=\"user-not-logged\">Uživatel nepřihlášen</span>");
        }
    }
}
