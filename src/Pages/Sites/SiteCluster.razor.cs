/*
 * A routed page of a site's pages, with the site named in the URL. When Display is "list" in any
 * case, it renders the generic editable page for Page with the same SiteName. Otherwise it renders
 * a tree with one DevSiteClusterItem per page from getList(null), and each item also gets the
 * current Site.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.BlazorAdmin.Components;
using Elvavex.Web.Models;

namespace Elvavex.BlazorAdmin.Pages.Sites
{
    [Route("/adminapp/sitecluster")]
    [Route("/adminapp/sitecluster/{SiteName}")]
    [Route("/adminapp/sitecluster/{SiteName}/{Display}")]
    public class SiteCluster : DevEditablePage<Page>
    {
        [Parameter] public string Display { get; set; }

        // The page tree needs a site: none named and none selected goes to the cluster.
        public SiteCluster() { SiteRequired = true; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if ((Display ?? "").ToLower() == "list")
            {
                builder.OpenComponent<DevEditablePage<Page>>(0);
                // Forwarding SiteName keeps the list on the same site the route named.
                builder.AddComponentParameter(8, "SiteName", SiteName);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "home-cluster");
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "site-tree");
            foreach (var page in getList(null))
            {
                builder.OpenComponent<DevSiteClusterItem>(5);
                builder.AddComponentParameter(6, "Item", page);
                builder.AddComponentParameter(7, "Site", Site);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

    }
}
