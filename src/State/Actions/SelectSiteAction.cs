/*
 * Action that selects a site and, optionally, a page, built either from model objects or from name
 * strings.
 */
using Elvavex.Sites;
using Elvavex.Web.Models;

namespace Elvavex.BlazorAdmin.State.Actions
{
    public class SelectSiteAction :IStateAction
    {
        public Site Site { get; set; }

        public Page? Page { get; set; }

        public SelectSiteAction(Site site)
        {
            Site = site;
            Page = null;
        }

        public SelectSiteAction(Site site, Page page):this(site)
        {
            Page = page;
        }

        public SelectSiteAction(string site, string page)
        {
            Site = new Site(site);
            // A null page name gives no Page, matching the site-only constructor.
            Page = page == null ? null : new Page(Site, page);
        }
    }
}
