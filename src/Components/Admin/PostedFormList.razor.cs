/*
 * Grid of form submissions of type T for a single form module. It wraps PersistableListPage with
 * the module's Config, narrows its query to entries whose ModuleKey matches, and supplies the
 * columns: a creation-date link column followed by the page's editable-field columns. The wrapped
 * page is captured by reference so the column fragment can call its helper methods.
 */
using Elvavex.WebModules.Models;
using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.Config;
using Elvavex.WebModules.Configs;
using Elvavex.Web;
using Elvavex.Contents;
using Elvavex.Web.Services;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.BlazorAdmin.Components.Admin;

public class PostedFormList<T> : ComponentBase where T : FormPosted, new()
{

    [Parameter]
    public FormPostedConfig Config { get; set; }

    PersistableListPage<T> page;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PersistableListPage<T>>(0);
        builder.AddComponentParameter(1, "Config", Config);
        // The page passed as context is ignored; renderColumns uses the captured page field
        // instead.
        builder.AddAttribute(2, "Columns", (RenderFragment<IPersistableListPage>)(context => renderColumns));
        // Only the entries posted through this form module.
        builder.AddComponentParameter(7, "CustomFilter", (Func<IQueryable<T>, DbContext, IQueryable<T>>)((q, ctx) => q.Where(it => it.ModuleKey == Config.ModuleKey)));
        // renderColumns dereferences page, so the columns depend on this capture having run.
        builder.AddComponentReferenceCapture(6, value => page = (PersistableListPage<T>)value);
        builder.CloseComponent();
    }

    void renderColumns(RenderTreeBuilder builder)
    {
        // Displayed in the local time zone of the machine running the code, as day.month year
        // hour:minute with no dot after the month, sorted newest first.
        builder.AddContent(3, page.LinkColumn<T>(it => it.UtcCreationDate, "Datum",
            it => (MarkupString)it.UtcCreationDate.ToLocalTime().ToString("dd.MM yyyy HH:mm"),
            ListSortDirection.Descending, false));
        builder.AddMarkupContent(4, "\r\n\r\n        ");
        builder.AddContent(5, page.EditableListFields());
    }

}
