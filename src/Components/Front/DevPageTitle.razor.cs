/*
 * Provides an editable, text-only page title that reads and writes Page.PageTitle and saves each
 * edit. Without a Name parameter, it takes the current page's full name.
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
using Elvavex.Web.Components.Front;

namespace Elvavex.BlazorAdmin.Components.Front;

[Web.Services.EditableControl(ControlType = "PageTitle")]
public partial class DevPageTitle : FrontHtmlEditorSitePersistable<Page>
{
    [Parameter]
    public bool AddPageNavigation { get; set; } = false;

    protected override string getText(Page item)
        => item?.PageTitle;

    protected override Task setText(Page item, string? text)
    {
        // Strips one enclosing paragraph wrapper, case-insensitively: "<p>Home</p>" has length 11,
        // and Substring(3, 4) yields "Home", where 3 is the length of "<p>" and 7 the combined
        // length of both tags.
        if (text?.ToLower().StartsWith("<p>") == true && text.ToLower().EndsWith("</p>")) text = text.Substring(3, text.Length - 7);
        item.PageTitle = text;
        persistableService.Save(item);
        return Task.CompletedTask;
    }

    protected override Page createDummy()
        => new Page(site, page.FullName);

    protected override void OnInitialized()
    {
        base.EditorType = Web.Config.HtmlEditorType.TextOnly;
        if (string.IsNullOrEmpty(Name)) Name = page?.FullName;
        base.OnInitialized();
    }

}
