/*
 * Reduces the app state for site selection only. A SelectSiteAction writes the site name, page
 * name and repository into the state object it receives and returns that same object.
 */
using Elvavex.BlazorAdmin.State.Actions;
using Elvavex.Helpers;
using Elvavex.Sites;

namespace Elvavex.BlazorAdmin.State
{
    public class AppStateReducer : IStateReducer<AppState>
    {
        public AppState Reduce(AppState state, IStateAction action)
        {
            if(action is SelectSiteAction siteAction)
            {
                state.CurrentSite = siteAction.Site.FullName;
                // When no page is selected, the current page is set to null.
                state.CurrentPage = siteAction.Page?.FullName;
                state.CurrentRepository = siteAction.Site.Repository;
            }
           
            return state;
        }

        public AppState GetInitialState() => new AppState() { };

        public AppState Clone(AppState state) => state.Clone();

        public bool ShouldReduceStateForAction(object action)
        {
            if (action is SelectSiteAction)
                return true;
            return false;
        }
    }
}
