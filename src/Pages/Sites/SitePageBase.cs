/*
 * A base for site pages that, once initialized, holds a Site built from the app state's current
 * site and passed through AsActual.
 */
using Elvavex.Sites;
using Elvavex.Helpers;
using Elvavex.BlazorAdmin.State;
using Elvavex.Web.Components;

namespace Elvavex.BlazorAdmin.Pages.Sites
{
    public abstract class SitePageBase : StateComponent<AppState>
    {
        protected Site CurrentSite { get; set; }
        public SitePageBase()
        {

        }


        protected override void OnInitialized()
        {
            base.OnInitialized();
            this.CurrentSite = new Site(State.CurrentSite).AsActual();
        }
    }




}
