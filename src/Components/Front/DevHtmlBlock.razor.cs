/*
 * Provides an editable front-end HTML block whose content is the Body of an HtmlBlock record,
 * saving every edit through the injected persistable service. When flagged as a page block, it
 * also applies SEO settings for the loaded block during initialization.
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
using Elvavex.Config;
using Elvavex.Web.Models.Mvc;

namespace Elvavex.BlazorAdmin.Components.Front;

public partial class DevHtmlBlock : FrontHtmlEditorSitePersistable<HtmlBlock>
{
    [Parameter]
    public bool IsPageHtmlBlock { get; set; } = false;

    protected override string getText(HtmlBlock item)
        => item.Body;

    protected override Task setText(HtmlBlock? item, string? text)
    {
        item.Body = text;
        persistableService.Save(item);
        return Task.CompletedTask;
    }

    protected override HtmlBlock createDummy()
        => new HtmlBlock(site, Name);

    protected override async Task OnInitializedAsync()
    {
        // Base initialization and SEO setup run inside the withoutRender scope, and a single
        // render is requested afterwards.
        using (this.withoutRender())
        {
            await base.OnInitializedAsync();
            if (IsPageHtmlBlock)
                if (Current != null)
                    await frontHtmlService.SetSeoForModel(Current, site, null, SeoSetType.HtmlBlock);
        }
        await InvokeAsync(StateHasChanged);
    }


}
