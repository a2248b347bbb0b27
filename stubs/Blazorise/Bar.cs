// Stand-in for Blazorise: Bar (a Bootstrap navbar) and its parts; BarDropdown opens its menu on click.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise;

public class Bar : BaseComponent
{
    [Parameter] public Breakpoint Breakpoint { get; set; }
    [Parameter] public Background Background { get; set; }
    [Parameter] public ThemeContrast ThemeContrast { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "nav");
        // Blazorise's Bar also keeps a visible or collapsed state that a BarToggler switches; this
        // stub renders a plain nav that has no such state.
        AddRootAttributes(b, 1, Classes("navbar", Breakpoint.Class(), ThemeContrast.Class(), Background.Class()));
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}

/// <summary>Always shown (no toggler is used).</summary>
public class BarMenu : ElementComponent { protected override string OwnClasses => "navbar-collapse d-flex"; }
public class BarStart : ElementComponent { protected override string OwnClasses => "navbar-nav mr-auto"; }
public class BarEnd : ElementComponent { protected override string OwnClasses => "navbar-nav ml-auto"; }
public class BarItem : ElementComponent { protected override string OwnClasses => "nav-item"; }

/// <summary>A link to To, or a button-like link raising Clicked.</summary>
public class BarLink : BaseComponent
{
    [Parameter] public string To { get; set; }
    [Parameter] public EventCallback Clicked { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "a");
        AddRootAttributes(b, 1, "nav-link");
        if (To != null) b.AddAttribute(4, "href", To);
        else b.AddAttribute(5, "role", "button");
        if (Clicked.HasDelegate) b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Clicked.InvokeAsync()));
        b.AddContent(7, ChildContent);
        b.CloseElement();
    }
}

public class BarDropdown : Dropdown
{
    protected override string OwnClasses => Classes("nav-item", "dropdown", IsOpen ? "show" : null);
}

public class BarDropdownToggle : BaseComponent
{
    [CascadingParameter] public Dropdown ParentDropdown { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "a");
        b.AddAttribute(1, "role", "button");
        b.AddAttribute(2, "aria-haspopup", "true");
        b.AddAttribute(3, "aria-expanded", ParentDropdown?.IsOpen == true ? "true" : "false");
        AddRootAttributes(b, 4, "nav-link dropdown-toggle");
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ParentDropdown?.Toggle()));
        b.AddContent(8, ChildContent);
        b.CloseElement();
    }
}

public class BarDropdownMenu : DropdownMenu { }

public class BarDropdownItem : BaseComponent
{
    [Parameter] public string To { get; set; }
    [CascadingParameter] public Dropdown ParentDropdown { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "a");
        AddRootAttributes(b, 1, "dropdown-item");
        b.AddAttribute(4, "href", To);
        // Navigation goes on as usual; the menu just closes.
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ParentDropdown?.Close()));
        b.AddContent(6, ChildContent);
        b.CloseElement();
    }
}
