/*
 * Makes a page-level HTML block that always marks itself as a page block, so SEO is applied, and
 * names itself after the current page's full name when no Name is given.
 */
using Blazorise;
using Microsoft.AspNetCore.Components;
using Elvavex.Sites;
using Elvavex.Helpers;
using Elvavex.Web.Config;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using System;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Front;

public partial class DevPageHtml : DevHtmlBlock
{
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        // Set before the base call, so an explicitly supplied IsPageHtmlBlock parameter would
        // overwrite it.
        IsPageHtmlBlock = true;
        await base.SetParametersAsync(parameters);
    }
    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(Name)) Name = page?.FullName;
        await base.OnInitializedAsync();
    }

}
