/*
 * Razor Pages model for the admin area's index page; its GET handler loads nothing, so the page
 * renders without any prepared data.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;

using Elvavex.Web;
using Elvavex.WebModules;
using Elvavex.Web.Services;
using Elvavex.Contents;

namespace Elvavex.BlazorAdmin.Areas.Admin.Pages;


public class IndexModel : PageModel
{
    public void OnGet()
    {
        
    }

}
