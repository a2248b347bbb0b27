/*
 * Serves as the shared base for front-end editors whose content is a site-persistable item of type
 * T. It supplies the Name parameter and the injected persistence service that subclasses use to
 * save edits.
 */
using Blazorise;
using Microsoft.AspNetCore.Components;
using Elvavex.Sites;
using Elvavex.Helpers;
using Elvavex.Web.Components.Front;
using Elvavex.Web.Config;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using System;
using System.Threading.Tasks;
using Elvavex.Persistency;

namespace Elvavex.BlazorAdmin.Components.Front;

public abstract class FrontHtmlEditorSitePersistable<T> : FrontHtmlEditorBase<T>
    where T : ISitePersistable,new()
{
    [Parameter]
    public string Name { get; set; }

    [Inject]
    protected IPersistableService<T> persistableService { get; set; }
    protected override async Task OnInitializedAsync()
    {
        using (this.withoutRender())
            await base.OnInitializedAsync();
    }

    /// <summary>
    /// Adds a per-instance class built from className and Name passed through FormatAsClassname.
    /// </summary>
    public override string GetEditClasses()
        => $"{base.GetEditClasses()} dev-{className}-{Name.FormatAsClassname()}";
}
