// Stand-in for Blazorise.Sidebar: the sidebar, built from a SidebarInfo (brand and items) or from its part components.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise.Sidebar;

public class SidebarInfo
{
    public SidebarBrandInfo Brand { get; set; }
    public List<SidebarItemInfo> Items { get; set; }
}

public class SidebarBrandInfo
{
    public string Text { get; set; }
    public string To { get; set; }
}

public class SidebarItemInfo
{
    public string To { get; set; }
    public string Text { get; set; }
    /// <summary>An IconName or a Font Awesome class string.</summary>
    public object Icon { get; set; }
    public List<SidebarItemInfo> SubItems { get; set; }
}

public class Sidebar : BaseComponent
{
    [Parameter] public SidebarInfo Data { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "nav");
        AddRootAttributes(b, 1, "sidebar");
        if (Data == null)
        {
            b.AddContent(4, ChildContent);
        }
        else
        {
            b.OpenComponent<SidebarContent>(5);
            b.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
            {
                if (Data.Brand != null)
                {
                    content.OpenComponent<SidebarBrand>(7);
                    content.AddComponentParameter(8, "ChildContent", (RenderFragment)(brand =>
                    {
                        brand.OpenElement(9, "a");
                        brand.AddAttribute(10, "href", Data.Brand.To ?? "");
                        brand.AddContent(11, Data.Brand.Text);
                        brand.CloseElement();
                    }));
                    content.CloseComponent();
                }
                content.OpenComponent<SidebarNavigation>(12);
                content.AddComponentParameter(13, "ChildContent", (RenderFragment)(nav =>
                {
                    foreach (var item in Data.Items ?? new List<SidebarItemInfo>())
                    {
                        nav.OpenComponent<SidebarDataItem>(14);
                        nav.AddComponentParameter(15, "Item", item);
                        nav.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            b.CloseComponent();
        }
        b.CloseElement();
    }
}

/// <summary>One SidebarItemInfo: a link, or (with SubItems) a toggle link and its sub-item list.</summary>
internal class SidebarDataItem : ComponentBase
{
    [Parameter] public SidebarItemInfo Item { get; set; }

    private SidebarSubItem subItem;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var hasSub = Item.SubItems?.Count > 0;
        b.OpenComponent<SidebarItem>(0);
        b.AddComponentParameter(1, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<SidebarLink>(2);
            if (hasSub) item.AddComponentParameter(3, "Toggled", EventCallback.Factory.Create<bool>(this, open => subItem?.Toggle(open)));
            else item.AddComponentParameter(4, "To", Item.To);
            item.AddComponentParameter(5, "Title", Item.Text);
            item.AddComponentParameter(6, "ChildContent", (RenderFragment)(link =>
            {
                if (Item.Icon != null)
                {
                    link.OpenComponent<Icon>(7);
                    link.AddComponentParameter(8, "Name", Item.Icon);
                    link.AddComponentParameter(9, "Margin", Margin.Is3.FromRight);
                    link.CloseComponent();
                }
                link.AddContent(10, Item.Text);
            }));
            item.CloseComponent();
            if (hasSub)
            {
                item.OpenComponent<SidebarSubItem>(11);
                item.AddComponentParameter(12, "ChildContent", (RenderFragment)(sub =>
                {
                    foreach (var child in Item.SubItems)
                    {
                        sub.OpenComponent<SidebarDataItem>(13);
                        sub.AddComponentParameter(14, "Item", child);
                        sub.CloseComponent();
                    }
                }));
                item.AddComponentReferenceCapture(15, r => subItem = (SidebarSubItem)r);
                item.CloseComponent();
            }
        }));
        b.CloseComponent();
    }
}

public class SidebarContent : ElementComponent { protected override string OwnClasses => "sidebar-content"; }
public class SidebarBrand : ElementComponent { protected override string OwnClasses => "sidebar-brand"; }
public class SidebarNavigation : ElementComponent { protected override string Tag => "ul"; protected override string OwnClasses => "sidebar-nav"; }
public class SidebarLabel : ElementComponent { protected override string Tag => "li"; protected override string OwnClasses => "sidebar-header"; }
public class SidebarItem : ElementComponent { protected override string Tag => "li"; protected override string OwnClasses => "sidebar-item"; }

/// <summary>A link to To; without To it opens and closes (raising Toggled with the new state).</summary>
public class SidebarLink : BaseComponent
{
    [Parameter] public string To { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public EventCallback<bool> Toggled { get; set; }

    private bool open;

    private async Task toggle()
    {
        open = !open;
        await Toggled.InvokeAsync(open);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "a");
        AddRootAttributes(b, 1, Classes("sidebar-link", string.IsNullOrEmpty(To) ? (open ? "open" : "collapsed") : null));
        b.AddAttribute(4, "title", Title);
        if (!string.IsNullOrEmpty(To)) b.AddAttribute(5, "href", To);
        else
        {
            b.AddAttribute(6, "role", "button");
            b.AddAttribute(7, "aria-expanded", open ? "true" : "false");
            b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
        }
        b.AddContent(9, ChildContent);
        b.CloseElement();
    }
}

/// <summary>The list of sub-items, shown while toggled open.</summary>
public class SidebarSubItem : BaseComponent
{
    private bool show;

    public void Toggle(bool? open = null)
    {
        show = open ?? !show;
        _ = InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "ul");
        AddRootAttributes(b, 1, Classes("sidebar-submenu", "collapse", show ? "show" : null));
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}
