/*
 * Renders one sidebar entry in one of two shapes, chosen by HasChildren. One shape is a toggle
 * link that opens and closes a sub item holding ChildContent. The other is a plain link whose
 * target comes from Url through the injected NavigationResolver. Both shapes show the Icon with a
 * right margin, followed by Title.
 */
using Blazorise;
using Blazorise.Sidebar;
using Elvavex.BlazorAdmin.Models;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Elvavex.BlazorAdmin.Components
{
    /// <summary>
    /// Menu items for sidebar
    /// </summary>
    public class DevSidebarItem : ComponentBase
    {
        [Parameter] public string Title { get; set; }
        [Parameter] public string Url { get; set; }
        [Parameter] public object Icon { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        /// <summary>
        /// Defaults to false, so an entry is a plain link unless the caller sets it.
        /// </summary>
        [Parameter] public bool HasChildren { get; set; } = false;
        /// <summary>
        /// Turns the relative Url into the link target; the leaf branch calls it on every render,
        /// so it must be available whenever HasChildren is false.
        /// </summary>
        [Inject] NavigationResolver urlResolver { get; set; } = null;


        /// <summary>
        /// Captured when the sub item renders; the toggle handler calls into it, so it is only
        /// usable after that render.
        /// </summary>
        SidebarSubItem sidebarSubItems;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Blazorise.Sidebar.SidebarItem>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>

            {
                if (HasChildren)
                {
                    __builder2.OpenComponent<global::Blazorise.Sidebar.SidebarLink>(2);
                    // Forwards the link's open state to the sub item, so clicking the parent shows
                    // or hides the nested entries.
                    __builder2.AddComponentParameter(3, "Toggled", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new Action<bool>(isOpen => sidebarSubItems.Toggle(isOpen))));
                    __builder2.AddComponentParameter(4, "IsShow", "false");
                    // Title must not be null here because Trim is called on it; the link's class
                    // is derived from the trimmed title by StringHelper.FormatAsClassname.
                    __builder2.AddComponentParameter(5, "Class", Elvavex.Helpers.StringHelper.FormatAsClassname(Title.Trim()));
                    __builder2.AddAttribute(6, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<global::Blazorise.Icon>(7);
                        __builder3.AddComponentParameter(8, "Name", Icon);
                        __builder3.AddComponentParameter(9, "Margin", global::Blazorise.Margin.Is3.FromRight);
                        __builder3.CloseComponent();
                        __builder3.AddContent(10, Title);
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(11, "\r\n        ");
                    __builder2.OpenComponent<global::Blazorise.Sidebar.SidebarSubItem>(12);
                    __builder2.AddComponentParameter(13, "IsShow", "false");
                    __builder2.AddAttribute(14, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        // Children are rendered only inside the collapsible sub item; the leaf
                        // branch ignores ChildContent.
                        __builder3.AddContent(15, ChildContent);
                    }
                    ));
                    __builder2.AddComponentReferenceCapture(16, (__value) => {
                             sidebarSubItems = (global::Blazorise.Sidebar.SidebarSubItem)__value;
                    }
                    );
                    __builder2.CloseComponent();
                }
                else
                {
                    // The leaf wraps its link in a second SidebarItem nested inside the outer one.
                    __builder2.OpenComponent<global::Blazorise.Sidebar.SidebarItem>(17);
                    __builder2.AddAttribute(18, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<global::Blazorise.Sidebar.SidebarLink>(19);
                        // GetUrl is called on each render, so the target always reflects the
                        // resolver's current mapping of Url.
                        __builder3.AddComponentParameter(20, "To", urlResolver.GetUrl(Url));
                        __builder3.AddComponentParameter(21, "Title", Title);
                        __builder3.AddAttribute(22, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<global::Blazorise.Icon>(23);
                            __builder4.AddComponentParameter(24, "Name", Icon);
                            __builder4.AddComponentParameter(25, "Margin", global::Blazorise.Margin.Is3.FromRight);
                            __builder4.CloseComponent();
                            __builder4.AddContent(26, Title);
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
        }
    }
}
