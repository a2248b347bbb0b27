/*
 * List page for ContentBase entities stored in a named repository, built on PersistableListPage.
 * Initialization runs the base setup, ensures the schema for T in the repository, and reads T's
 * entity type from a short-lived repository context. Rendering shows an optional search box and a
 * DevContentGrid that loads rows through the base getData, with paging taken from
 * PageAdminOptions. The grid reference is captured into the base grid field, so getGridData can
 * hand it to a custom OnGetData loader.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Elvavex.Web.Components;
using Elvavex.Contents;
using Elvavex.Config;
using Elvavex.Web.Services;
using Elvavex.Web.Helpers;

using Blazorise;

namespace Elvavex.BlazorAdmin.Components.Admin;


public class ContentPersistableListPage<T> : PersistableListPage<T> where T : ContentBase, new()
{

    [Parameter]
    public string Repository { get; set; } = "base";

    [Inject]
    RepositoryService repositoryService { get; set; } = null;

    /// <summary>
    /// Entity type of T as registered in the repository's context, read in OnInitializedAsync.
    /// </summary>
    Type contentType;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (AllowSearch)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "search-box");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "name", "search");
            // Key presses go to the base searchEnter handler, while the typed text reaches
            // searchString only through the change binding below.
            builder.AddAttribute(5, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, searchEnter));
            // These three lines rebuild what @bind produces. The value is formatted from
            // searchString, onchange writes it back, and SetUpdatesAttributeName tells the
            // renderer the browser changes "value" itself, so diffs do not overwrite typed text.
            builder.AddAttribute(6, "value", BindConverter.FormatValue(searchString));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => searchString = value, searchString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, doSearch));
            builder.OpenComponent<Icon>(12);
            builder.AddComponentParameter(13, "Class", "mr-2");
            builder.AddComponentParameter(14, "Name", IconName.Search);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<DevContentGrid<T>>(15);
        builder.AddComponentParameter(16, "OnGetDataAsync", new Func<GetDataContext<T>, Task<IEnumerable<T>>>(getData));
        // Without PageAdminOptions, the default PagingType and a PageSize of 0 are passed to the
        // grid.
        builder.AddComponentParameter(17, "PagingType", PageAdminOptions?.PagingType ?? default);
        builder.AddComponentParameter(18, "PageSize", PageAdminOptions?.PageSize ?? 0);
        // Columns is called with this page as its argument, so column fragments can use the page's
        // helpers.
        builder.AddAttribute(19, "Columns", (RenderFragment)(columnsBuilder => columnsBuilder.AddContent(20, Columns(this))));
        // The capture runs only once the grid is instantiated, so grid is null until the first
        // render has been applied.
        builder.AddComponentReferenceCapture(21, value => grid = (DevContentGrid<T>)value);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // The schema check runs after base initialization and before the context is opened, so the
        // entity type is read against a checked schema.
        repositoryService.CheckSchema<T>(Repository, true);
        // The context is disposed right after the entity type is read.
        using var ctx = RepositoryDbContext.Create(Repository);
        contentType = ctx.GetEntityType(typeof(T));
    }

    protected override Task<IEnumerable<T>> getGridData(GetDataContext<T> context)
    {
        // A custom loader replaces the base loading entirely; it receives gridService, the
        // captured grid, and the request context.
        if (PageAdminOptions?.OnGetData != null) return PageAdminOptions.OnGetData(gridService, grid, context);
        return base.getGridData(context);
    }

}
