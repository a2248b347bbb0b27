/*
 * Builds the admin sidebar: a brand link, a "System root" label and a set of DevSidebarItem
 * entries that depends on the current repository and site in AppState. Site cluster is listed in
 * every state. The root items appear only when neither a repository nor a site is selected, and
 * the site items appear only when a site is. Each item gets a relative Url, which DevSidebarItem
 * resolves into the link target.
 */
using Blazorise;
using Blazorise.Sidebar;
using Elvavex.BlazorAdmin.Models;
using Elvavex.BlazorAdmin.State;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Components
{
    /// <summary>
    /// Menu structure
    /// </summary>
    public class DevSidebar : DevComponentBase<AppState>
    {
        /// <summary>
        /// Reads State.CurrentRepository and State.CurrentSite while rendering, so the menu matches
        /// those values as they stand at each render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Blazorise.Sidebar.Sidebar>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::Blazorise.Sidebar.SidebarContent>(2);
                __builder2.AddAttribute(3, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::Blazorise.Sidebar.SidebarBrand>(4);
                    __builder3.AddAttribute(5, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        // An href with no value links to the current document.
                        __builder4.AddMarkupContent(6, "<a href>Elvavex</a>");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(7, "\r\n        ");
                    __builder3.OpenComponent<global::Blazorise.Sidebar.SidebarNavigation>(8);
                    __builder3.AddAttribute(9, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<global::Blazorise.Sidebar.SidebarLabel>(10);
                        __builder4.AddAttribute(11, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            // The label is plain text heading the navigation list; it links
                            // nowhere.
                            __builder5.AddContent(12, "System root");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(13, "\r\n            ");
                        // Rendered whatever repository or site is selected.
                        __builder4.OpenComponent<global::Elvavex.BlazorAdmin.Components.DevSidebarItem>(14);
                        __builder4.AddComponentParameter(15, "Title", "Site cluster");
                        __builder4.AddComponentParameter(16, "Icon", "fas fa-stream");
                        __builder4.AddComponentParameter(17, "Url", "cluster");
                        __builder4.CloseComponent();
                        // Shown only at the root, where both the repository and the site must be
                        // null or empty. With a repository selected but no site, only Site cluster
                        // remains in the list.
                        if (string.IsNullOrEmpty(State.CurrentRepository) && string.IsNullOrEmpty(State.CurrentSite))
                        { 
                            __builder4.OpenComponent<global::Elvavex.BlazorAdmin.Components.DevSidebarItem>(18);
                            __builder4.AddComponentParameter(19, "Title", "Repositories");
                            __builder4.AddComponentParameter(20, "Icon", "far fa-file");
                            __builder4.AddComponentParameter(21, "Url", "repositories");
                            __builder4.CloseComponent();
                            __builder4.OpenComponent<global::Elvavex.BlazorAdmin.Components.DevSidebarItem>(22);
                            __builder4.AddComponentParameter(23, "Title", "Memberships");
                            __builder4.AddComponentParameter(24, "Icon", "fas fa-user-friend");
                            __builder4.AddComponentParameter(25, "Url", "memberships");
                            __builder4.CloseComponent();
                            __builder4.OpenComponent<global::Elvavex.BlazorAdmin.Components.DevSidebarItem>(26);
                            __builder4.AddComponentParameter(27, "Title", "System info");
                            __builder4.AddComponentParameter(28, "Icon", "fas fa-info");
                            __builder4.AddComponentParameter(29, "Url", "systeminfo");
                            __builder4.CloseComponent();
                        }
                        // This block needs a non-empty site and the block above needs an empty
                        // one, so the two never render together.
                        if (!string.IsNullOrEmpty(State.CurrentSite))
                        { 
                            __builder4.OpenComponent<global::Elvavex.BlazorAdmin.Components.DevSidebarItem>(30);
                            __builder4.AddComponentParameter(31, "Title", "Pages");
                            __builder4.AddComponentParameter(32, "Icon", "fas fa-stream");
                            // The site name becomes part of the route: a CurrentSite of "blog"
                            // gives "sitecluster/blog" before DevSidebarItem resolves it.
                            __builder4.AddComponentParameter(33, "Url", "sitecluster/" + 
                                                                                        State.CurrentSite
                            );
                            __builder4.CloseComponent();
                            __builder4.OpenComponent<global::Elvavex.BlazorAdmin.Components.DevSidebarItem>(34);
                            __builder4.AddComponentParameter(35, "Title", "Labels");
                            __builder4.AddComponentParameter(36, "Url", "labels");
                            __builder4.CloseComponent();
                        }
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
