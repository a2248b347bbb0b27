using Elvavex.Sites;
using Elvavex.Web.Models.Mvc;

namespace Elvavex.BlazorAdmin.State
{
    /// <summary>
    /// Holds the admin's current selection: the site, the page and the repository. AppStateReducer
    /// changes it in place.
    /// </summary>
    public class AppState
    {
        /// <summary>
        /// Full name of the selected site, taken from Site.FullName in AppStateReducer.
        /// </summary>
        public string CurrentSite { get; set; }

        public string? CurrentPage { get; set; }

        public string? CurrentRepository { get; set; }

        public ValueDictionary<string, string> GlobalOptions { get; set; } = null!;
    }
}
