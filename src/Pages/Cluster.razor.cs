/*
 * A routed page of sites. When the Display segment is "list" in any case, it renders the generic
 * editable page for Site instead. Otherwise it renders a tree with one DevClusterItem per site
 * returned by getList(null).
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.BlazorAdmin.Components;
using Elvavex.Sites;

namespace Elvavex.BlazorAdmin.Pages
{
    [Route("/adminapp/cluster")]
    [Route("/adminapp/cluster/{Display}")]
    public class Cluster : DevEditablePage<Site>
    {
        [Parameter] public string Display { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Display, as on the bare route, is treated as empty and gives the tree.
            if ((Display ?? "").ToLower() == "list")
            {
                builder.OpenComponent<DevEditablePage<Site>>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "home-cluster");
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "site-tree");
            foreach (var site in getList(null))
            {
                // The same sequence numbers repeat in each loop pass, because the render tree
                // builder ties them to a source position, not to an item.
                builder.OpenComponent<DevClusterItem>(5);
                builder.AddComponentParameter(6, "Item", site);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
