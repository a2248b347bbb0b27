/*
 * Renders an always-visible login dialog whose body and footer both switch on whether the auth
 * service reports a logged-in user: a logout form plus the current username, or a
 * username/password form. BuildRenderTree builds the modal frame and delegates the body and footer
 * to BuildBody and BuildFooter. The submit buttons live in the footer, outside the form element,
 * so they name their form by id to post it. Each form posts natively to the server with the
 * current page URI in the query, and OnParametersSet turns a loginError flag in the current URL
 * into a visible message.
 */
using Blazorise;
using Elvavex.Authentication;
using Elvavex.Web.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Components;

/// <summary>
/// Přihlášení pro admin panel
/// </summary>
public class DevLogin : ComponentBase
{

    /// <summary>
    /// Filled by the reference capture at the end of BuildRenderTree after the modal instance is
    /// created.
    /// </summary>
    Modal modalRef;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers must stay constant per call site so the renderer can diff frames
        // between renders; the body and footer builders use their own ranges (15–63, 67–78) that
        // fit between the numbers used here.
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "Visible", true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenElement(3, "div");
            dialog.AddAttribute(4, "class", "modal-dialog-centered modal-dialog-login");
            dialog.OpenComponent<ModalContent>(5);
            dialog.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ModalHeader>(7);
                content.AddAttribute(8, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<ModalTitle>(9);
                    header.AddAttribute(10, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(11, "Přihlášení")));
                    header.CloseComponent();
                }));
                content.CloseComponent();
                content.AddMarkupContent(12, "\r\n        ");
                content.OpenComponent<ModalBody>(13);
                content.AddAttribute(14, "ChildContent", (RenderFragment)BuildBody);
                content.CloseComponent();
                content.AddMarkupContent(64, "\r\n        ");
                content.OpenComponent<ModalFooter>(65);
                content.AddAttribute(66, "ChildContent", (RenderFragment)BuildFooter);
                content.CloseComponent();
            }));
            dialog.CloseComponent();
            dialog.CloseElement();
        }));
        // Reference capture frames must follow the component's attributes and precede its
        // CloseComponent.
        builder.AddComponentReferenceCapture(79, value => modalRef = (Modal)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on every render of the modal body, so the branch follows the login state at that
    /// moment.
    /// </summary>
    void BuildBody(RenderTreeBuilder body)
    {
        if (authService.IsLogged())
        {
            body.OpenElement(15, "form");
            body.AddAttribute(16, "id", "logoutForm");
            body.AddAttribute(17, "method", "post");
            body.AddAttribute(18, "action", "/logout?redirect=" + Uri.EscapeDataString(navManager.Uri));
            body.OpenElement(19, "input");
            body.AddAttribute(20, "type", "hidden");
            // Besides the query value, the form also posts a field named "redirect" taken from the
            // LogoutRedirectUrl parameter.
            body.AddAttribute(21, "value", ComponentHelper.HtmlRaw(this, LogoutRedirectUrl));
            body.AddAttribute(22, "name", "redirect");
            body.CloseElement();
            body.AddMarkupContent(23, "\r\n                ");
            body.OpenComponent<Field>(24);
            body.AddAttribute(25, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<Label>(26);
                field.AddAttribute(27, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(28, "Jste přihlášen jako: ");
                    label.OpenElement(29, "strong");
                    label.AddContent(30, authService.LoggedUsername());
                    label.CloseElement();
                }));
                field.CloseComponent();
            }));
            body.CloseComponent();
            body.CloseElement();
        }
        else
        {
            body.OpenElement(31, "form");
            body.AddAttribute(32, "id", "loginForm");
            body.AddAttribute(33, "method", "post");
            body.AddAttribute(34, "action", "/post-login?redirect=" + Uri.EscapeDataString(navManager.Uri));
            body.OpenElement(35, "input");
            body.AddAttribute(36, "type", "hidden");
            body.AddAttribute(37, "value", ComponentHelper.HtmlRaw(this, SuccessRedirectUrl));
            body.AddAttribute(38, "name", "redirect");
            body.CloseElement();
            body.AddMarkupContent(39, "\r\n\r\n                    ");
            body.OpenComponent<Field>(40);
            body.AddAttribute(41, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<Label>(42);
                field.AddAttribute(43, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(44, "Uživatelské jméno")));
                field.CloseComponent();
                field.AddMarkupContent(45, "\r\n                        ");
                field.OpenComponent<TextEdit>(46);
                // Typing stores the value in userName, and passing it back as Text keeps the box
                // filled when the component re-renders.
                field.AddComponentParameter(47, "TextChanged", EventCallback.Factory.Create<string>(this, v => userName = v));
                field.AddComponentParameter(48, "Text", userName);
                // Sets username as the key this input is posted under.
                field.AddComponentParameter(49, "name", "username");
                field.CloseComponent();
            }));
            body.CloseComponent();
            body.AddMarkupContent(50, "\r\n                    ");
            body.OpenComponent<Field>(51);
            body.AddAttribute(52, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<Label>(53);
                field.AddAttribute(54, "ChildContent", (RenderFragment)(label => label.AddContent(55, "Heslo")));
                field.CloseComponent();
                field.AddMarkupContent(56, "\r\n                        ");
                // Only TextChanged is wired here, so the stored password is never passed back into
                // the box as Text.
                field.OpenComponent<TextEdit>(57);
                field.AddComponentParameter(58, "Role", TextRole.Password);
                field.AddComponentParameter(59, "TextChanged", EventCallback.Factory.Create<string>(this, v => password = v));
                field.AddComponentParameter(60, "name", "password");
                field.CloseComponent();
            }));
            body.CloseComponent();
            // The error text appears only in the login branch; null or empty shows nothing.
            if (!string.IsNullOrEmpty(error))
            {
                body.OpenElement(61, "div");
                body.AddAttribute(62, "style", "color: red");
                body.AddContent(63, error);
                body.CloseElement();
            }
            body.CloseElement();
        }
    }

    /// <summary>
    /// Checks login state separately from BuildBody, so the button id always matches whichever form
    /// the same state produced.
    /// </summary>
    void BuildFooter(RenderTreeBuilder footer)
    {
        if (authService.IsLogged())
        {
            footer.OpenComponent<Button>(67);
            footer.AddComponentParameter(68, "Type", ButtonType.Submit);
            // The form id ties this button to the form in the body, letting it submit that form
            // from outside it.
            footer.AddComponentParameter(69, "form", "logoutForm");
            footer.AddComponentParameter(70, "Color", Color.Secondary);
            footer.AddAttribute(71, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(72, "Odhlásit")));
            footer.CloseComponent();
        }
        else
        {
            footer.OpenComponent<Button>(73);
            footer.AddComponentParameter(74, "Type", ButtonType.Submit);
            footer.AddComponentParameter(75, "form", "loginForm");
            footer.AddComponentParameter(76, "Color", Color.Primary);
            footer.AddAttribute(77, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(78, "Přihlásit")));
            footer.CloseComponent();
        }
    }

    /// <summary>
    /// Runs whenever parameters are set, so the check repeats on each parameter update.
    /// </summary>
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        var loginError = UrlHelper.GetParam<string>(navManager, "loginError");
        // Only the exact value "1" sets the message; any other value or a missing parameter leaves
        // the error unchanged.
        if (loginError == "1") error = "Chyba přihlášení!";
    }

    /// <summary>
    /// Queried by both BuildBody and BuildFooter on every render.
    /// </summary>
    [Inject]
    IElvavexAuthService authService { get; set; }

    [Inject]
    protected NavigationManager navManager { get; set; }

    /// <summary>
    /// Sent as the hidden "redirect" field of the login form.
    /// </summary>
    [Parameter]
    public string SuccessRedirectUrl { get; set; }

    /// <summary>
    /// Sent as the hidden "redirect" field of the logout form.
    /// </summary>
    [Parameter]
    public string LogoutRedirectUrl { get; set; }

    string userName;
    string password;
    string error = null;
}
