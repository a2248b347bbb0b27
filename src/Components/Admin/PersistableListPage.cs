/*
 * Renders an admin list page for one persistable entity type: an optional search box above a
 * DevGrid, whose columns come from a caller-supplied Columns fragment built with LinkColumn,
 * Column or EditableListFields through the IPersistableListPage interface. The grid loads each
 * page through getData. That method uses the caller's GetData delegate if one is set, the grid
 * service's repository query for ContentBase types, or an in-memory sort and page over
 * PersistableService.All. For ContentBase types the search text becomes OR-combined LIKE filters.
 * Editing, creating and deleting go through an IEditable taken from parameters or the environment,
 * modal dialogs and PersistableService, and each ends by refreshing the grid captured by reference
 * in BuildRenderTree.
 */
using System.Linq.Expressions;
using Elvavex.Persistency;
using Elvavex.Helpers;
using Microsoft.EntityFrameworkCore;
using Elvavex.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Services;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components.Web;
using Blazorise;
using System.ComponentModel;
using Elvavex.Contents;
using System.Linq;
using Elvavex.Web.Models.Admin;
using Elvavex.Common;
using Elvavex.Sites;

namespace Elvavex.BlazorAdmin.Components.Admin;

/// <summary>
/// Contract handed to the Columns and RenderButtons fragments, so markup can declare grid columns
/// and start deletes without naming T.
/// </summary>
public interface IPersistableListPage 
{
    RenderFragment LinkColumn<D>(Expression<Func<D,object>> property, string? title = null, Func<D,MarkupString>? value = null, ListSortDirection? initialSort = null, bool allowFilter = false);
    RenderFragment Column<D>(Expression<Func<D, object>> property, string? title = null, RenderFragment<ColumnTemplateModel<D>>? content = null, ListSortDirection? initialSort = null);
    Task DeleteItem<D>(D item);
    RenderFragment EditableListFields();
}

/// <summary>
/// T needs a parameterless constructor because getData builds an instance with UUID "*" to pass to
/// PersistableService.All.
/// </summary>
public class PersistableListPage<T> : ComponentBase, IPersistableListPage where T : class, IPersistable, new() {
    [Parameter] public RenderFragment<IPersistableListPage>? Columns { get; set; }
    [Parameter] public RenderFragment<IPersistableListPage>? RenderButtons { get; set; }
    /// <summary>
    /// When set, this replaces the built-in loading, but getData still counts and pages its result,
    /// so it should return the full unpaged set.
    /// </summary>
    [Parameter] public Func<GetDataContext<T>,Task<IEnumerable<T>>>? GetData { get; set; }
    [Parameter] public string? SiteName { get; set; }
    /// <summary>
    /// Applied only on the repository path for ContentBase types; search filters are layered on
    /// after it.
    /// </summary>
    [Parameter] public Func<IQueryable<T>,DbContext,IQueryable<T>>? CustomFilter { get; set; }
    [Parameter] public Func<T>? CreateDummy { get; set; }
    [Parameter] public PageAdminOptions<T>? PageAdminOptions { get; set; }
    [Parameter] public bool AllowAdd { get; set; } = true;
    [Parameter] public bool AllowSearch { get; set; } = true;
    [Inject] protected IAdminService layoutService { get; set; }
    [Inject] public IPersistableService<T> PersistableService { get; set; }
    [Inject] public Elvavex.Web.IModalService ModalService { get; set; }
    [Inject] protected DevGridService gridService { get; set; }
    [Inject] protected EditableService editableService { get; set; }
    [Inject] private WebRazorHelper razorHelper { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // A lambda is stored rather than a fragment, so the layout evaluates RenderButtons or the
        // default add button each time it renders, with this page as context.
        layoutService.LayoutButtons = () => RenderButtons?.Invoke(this) ?? RenderDefaultButtons();
        // Defaults to button paging with 100 rows when the caller gives no options.
        if (PageAdminOptions == null) {
            PageAdminOptions = new PageAdminOptions<T>() { 
                PagingType = GridPaging.Buttons,
                PageSize = 100 
            };
        }
    }
    [Parameter] public Elvavex.Web.Models.IEditable? Editable { get; set; }
    [Parameter] public Elvavex.Config.IModuleConfig? Config { get; set; }

    /// <summary>
    /// Editable is resolved after parameters are assigned, so a value passed by the parent wins.
    /// The environment lookup only fills it when absent, and if the lookup throws, Editable stays
    /// null, which hides edit links and the add button.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters) {
        await base.SetParametersAsync(parameters);
        try {
            if (Editable == null) Editable = Environment.GetService<IEditable<T>>();
        }
        catch { }
    }

    /// <summary>
    /// Returns a fragment that declares a DevGridColumn when rendered inside the grid's Columns.
    /// Its cells are links that open EditItem when an Editable exists, and plain spans otherwise.
    /// </summary>
    public RenderFragment LinkColumn<D>(Expression<Func<D,object>> property, string? title = null, Func<D,MarkupString>? value = null, ListSortDirection? initialSort = null, bool allowFilter = false) {
        return builder1 => {
            RenderFragment<ColumnTemplateModel<D>> columnTemplate = context => builder3 => {
                if (Editable != null) {
                    builder3.OpenElement(1, "a");
                    builder3.AddAttribute(2, "href", "javascript:void(0)");
                    // The callback's receiver is this component, so the page re-renders after the
                    // edit call completes.
                    builder3.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditItem<D>(context.Item))); ;
                    // An optional value delegate replaces the default HTML-encoded property text.
                    builder3.AddContent(4, getPropertyValue<D>(context.Item, property, value));
                    builder3.CloseElement();
                }
                else {
                    builder3.OpenElement(1, "span");
                    builder3.AddContent(4, getPropertyValue<D>(context.Item, property, value));
                    builder3.CloseElement();
                }
            };
            builder1.OpenComponent<DevGridColumn<D>>(0);
            builder1.AddComponentParameter(1, "Property", property);
            builder1.AddComponentParameter(2, "Title", getPropertyTitle<D>(property, title));
            builder1.AddComponentParameter(3, "ColumnTemplate", columnTemplate);
            builder1.AddComponentParameter(4, "InitialSort", initialSort);
            builder1.AddComponentParameter(5, "AllowFilter", allowFilter);
            builder1.CloseComponent();
        };
    }

    /// <summary>
    /// Untyped overload for markup that cannot name T: the lambda is rewritten to take T, the
    /// formatter is wrapped to accept T, and the call goes to the generic version.
    /// </summary>
    public RenderFragment LinkColumn(Expression<Func<object, object>> property, string? title = null, Func<object, MarkupString>? value = null, ListSortDirection? initialSort = null, bool allowFilter = false) {
        var typedProperty = (Expression<Func<T, object>>)ReflectionHelper.ChangeParamType<object, T>(property);
        return LinkColumn<T>(typedProperty, title, value == null ? null : new Func<T, MarkupString>(v => value(v)), initialSort, allowFilter);
    }

    /// <summary>
    /// Resolves the title in this order: the explicit title, then the matching Editable field's
    /// title for the module, then the raw property name. A null property, or one with no
    /// PropertyInfo, yields "". For example, x =&gt; x.Name with no title and no matching field
    /// gives "Name".
    /// </summary>
    protected string? getPropertyTitle<D>(Expression<Func<D, object>>? property, string ?title) {
        if (!string.IsNullOrEmpty(title)) return title;
        if (property == null) return "";
        var pi = Elvavex.Helpers.ReflectionHelper.GetPropertyInfo(property);
        if (pi == null) return "";
        if (Editable != null) {
            var f = Editable.GetFields(new EditableContext { ModuleKey = Config?.ModuleKey }).FirstOrDefault(it => it.Name == pi.Name);
            if (f != null) return f.Title;
        }
        return pi.Name;
    }

    /// <summary>
    /// A custom formatter's markup is used as is. Otherwise the value is HTML-encoded before being
    /// wrapped, so null renders empty and text such as "&lt;b&gt;" shows literally.
    /// </summary>
    protected MarkupString getPropertyValue<D>(D item, Expression<Func<D, object>>? property, Func<D, MarkupString> ? value) {
        if (value != null) return value(item);
        object? val = ReflectionHelper.GetPropertyValue<D, object>(property, item);
        return new MarkupString(val == null ? string.Empty : System.Net.WebUtility.HtmlEncode(val.ToString()));
    }

    /// <summary>
    /// Returns the column's own CustomSort result when the sort accessor is a
    /// DevGridColumn&lt;T&gt; that defines one, and null otherwise.
    /// </summary>
    protected virtual IQueryable<T>? customSort(IQueryable<T> query, DbContext ctx, IPropertyAccessor<T> sort, ListSortDirection direction) {
        if (sort is DevGridColumn<T> col && col.CustomSort != null) {
            return col.CustomSort(query, ctx, direction);
        }
        return null;
    }

    /// <summary>
    /// Called by the grid for each page with its page, page size, sort and filter. RepositoryName
    /// comes from the options only when the grid left it null.
    /// </summary>
    protected async Task<IEnumerable<T>> getData(GetDataContext<T> context) {
        IEnumerable<T> all;
        context.RepositoryName ??= PageAdminOptions?.RepositoryName;
        if (GetData != null) {
            all = await GetData(context);
        }
        else {
            // The site name defaults to "base", the same default CreateItem uses.
            var site = new Site(SiteName ?? "base").AsActual<Site>();
            var dummy = new T() { UUID = "*" };
            if (dummy is ISitePersistable sp) sp.SiteName = site.Name;
            // ContentBase types go to the grid service, which receives paging and sorting in the
            // context. This branch returns directly and skips the in-memory paging below.
            if (dummy is ContentBase cont) {
                var customFilter = CustomFilter;
                // Without search text, the caller's CustomFilter is passed through unchanged.
                if (!string.IsNullOrWhiteSpace(searchString)) {
                    // Runs the caller's CustomFilter first, then ORs a case-insensitive LIKE
                    // '%text%' over every column marked AllowFilter. For example, searching "ab"
                    // with filterable Name and Title keeps rows where either contains "ab". With
                    // no filterable column the query is returned unchanged.
                    customFilter = (q, ctx) => {
                        if (CustomFilter != null) q = CustomFilter(q, ctx);
                        Expression<Func<T, bool>>? toFilter = null;
                        // Reads the grid's current columns, so it relies on the grid reference
                        // captured in BuildRenderTree.
                        foreach (var dt in grid.GridColumns) {
                            if (dt.Property != null && dt.AllowFilter) {
                                // A filterable column must resolve to a string member, or the
                                // whole data load throws with the column's name.
                                var getter = ReflectionHelper.GetFuncMemberExpression<T, string>(dt.Property.Body, false);
                                if (getter == null) throw new Exception($"Column {dt.GetName()} cannot be used for filter.");
                                var expr = EfCoreHelper.EFLikeExpression(dt.Property, $"%{searchString}%", StringComparison.OrdinalIgnoreCase);
                                toFilter = toFilter == null ? expr : ExpressionsHelper.AddBooleanExpression(toFilter, expr, ExpressionBooleanOperation.OrElse);
                            }
                        }
                        return toFilter == null ? q : q.Where(toFilter);
                    };
                }
                context.CustomFilter = customFilter;
                return await getGridData(context);
            }
            else {
                // Non-content types are loaded fully into memory and sorted by compiling the
                // column's property expression; they are then counted and paged below.
                all = PersistableService.All(dummy);
                if (context.Sort != null) {
                    var sortKey = context.Sort.Property.Compile();
                    all = context.Direction == ListSortDirection.Ascending ? all.OrderBy(sortKey) : all.OrderByDescending(sortKey);
                }
                site = null;
                dummy = null!;
            }
        }
        // Page is zero-based: Page 2 with PageSize 100 and 250 items yields rows 200–249 and a
        // PagedList whose total is 250.
        var total = all.Count();
        all = all.Skip(context.Page * context.PageSize).Take(context.PageSize);
        return new PagedList<T>(all.ToArray(), context.Page, context.PageSize, total);
    }

    /// <summary>
    /// Virtual, so a derived page can route the content query elsewhere.
    /// </summary>
    virtual protected Task<IEnumerable<T>> getGridData(GetDataContext<T> context) => gridService.GetRepositoryData<T>(context);


    /// <summary>
    /// Shows a yes/no confirmation, and only Yes removes the item. A removal error is shown in a
    /// modal instead of propagating, and the grid refreshes either way. The item is cast to T, so
    /// passing anything else throws InvalidCastException.
    /// </summary>
    public Task DeleteItem<D>(D item) {
        var targetItem = (T)(object)item;
        return ModalService.ShowConfirmAsync("Smazat záznam", "Opravdu chcete smazat záznam?", async i => {
            if (i == ModalButtonType.Yes) {
                try { 
                    PersistableService.Remove(targetItem, true);
                }
                catch (Exception ex) {
                    await ModalService.ShowExceptionAsync(ex);
                }
                await grid.RefreshAsync();
            }
            return true;
        });
    }
    /// <summary>
    /// Save callback handed to the edit modal: it persists the item, then reloads the grid so the
    /// changed values show.
    /// </summary>
    protected async Task saveItem<D>(D u) {
        PersistableService.Save((T)(object)u);
        await grid.RefreshAsync();
    }
    /// <summary>
    /// Does nothing without an Editable. The item opens in edit mode (ForCreate false) within the
    /// module's context.
    /// </summary>
    public async Task EditItem<D>(D item) {
        if (Editable != null) {
            await editableService.EditAsync<D>(Editable, new EditableContext(item, Config?.ModuleKey, false), ModalService, saveItem);
        }
    }

    /// <summary>
    /// The new item comes from CreateDummy when given, else from Editable.CreateNew. Site-bound
    /// items get the page's site (default "base") before the create modal opens.
    /// </summary>
    public async Task CreateItem() {
        if (Editable != null) {
            var dummy = CreateDummy?.Invoke() ?? (T)Editable.CreateNew(new() { ForCreate = true, ModuleKey = Config?.ModuleKey });
            if (dummy is ISitePersistable sp) sp.SiteName = SiteName ?? "base";
            var ctx = new EditableContext(dummy, Config?.ModuleKey, true);
            
            // The callback's flag decides whether to persist: items still marked IsDummy are added
            // as new records, others are saved. The grid refreshes even when the flag is false.
            await editableService.CreateAsync<T>((IEditable<T>)Editable, ctx, ModalService, async (u,b) => {
                if (b) {
                    if (u.IsDummy) PersistableService.Add(u);
                    else PersistableService.Save(u);
                }
                await grid.RefreshAsync();
            });
        }
    }
    /// <summary>
    /// Only Enter or NumpadEnter starts a search here. The typed text reaches searchString through
    /// the input's onchange binder, not this handler.
    /// </summary>
    protected async Task searchEnter(KeyboardEventArgs e) {
        if (e.Code == "Enter" || e.Code == "NumpadEnter") {
            await doSearch(null!);
        }
    }
    protected async Task doSearch(MouseEventArgs e) {
        // Reloads the grid, and getData then reads the current searchString.
        await grid.RefreshAsync(true, true);
    }
    /// <summary>
    /// Like LinkColumn, but the cell template is whatever the caller passes (possibly null), and no
    /// filter flag is set.
    /// </summary>
    public RenderFragment Column<D>(Expression<Func<D, object>> property, string? title = null, RenderFragment<ColumnTemplateModel<D>>? content = null, ListSortDirection? initialSort = null) {
        return builder1 => {
            builder1.OpenComponent<DevGridColumn<D>>(0);
            builder1.AddComponentParameter(1, "Property", property);
            builder1.AddComponentParameter(2, "Title", getPropertyTitle<D>(property, title));
            builder1.AddComponentParameter(3, "ColumnTemplate", content);
            builder1.AddComponentParameter(4, "InitialSort", initialSort);
            builder1.CloseComponent();
        };
    }

    /// <summary>
    /// Untyped overload: rewrites the lambda to take T and adapts the object-typed template so it
    /// receives the ColumnTemplateModel&lt;T&gt;.
    /// </summary>
    public RenderFragment Column(Expression<Func<object, object>> property, string? title = null, RenderFragment<object>? content = null, ListSortDirection? initialSort = null) {
        var typedProperty = (Expression<Func<T, object>>)ReflectionHelper.ChangeParamType<object, T>(property);
        return Column<T>(typedProperty, title, content == null ? null : new RenderFragment<ColumnTemplateModel<T>>(t => content(t)), initialSort);
    }

    /// <summary>
    /// Cell template for an editable field. A GridTemplate, or failing that a DisplayTemplate, is
    /// formatted against the item as raw markup. Without either, String fields become edit links
    /// and other types encoded spans. renderDescendantColumn calls this method by name through
    /// reflection, so renaming it breaks that call.
    /// </summary>
    private RenderFragment<ColumnTemplateModel<D>> template<D>(Elvavex.Web.Models.EditableFieldInfo f, Expression<Func<D, object>> property) {
        return context => builder2 => {
            if (f.GridTemplate != null || f.DisplayTemplate != null) {
                builder2.AddContent(0, (MarkupString)f.FormatTemplate<D>(context.Item, (object?)f.GridTemplate ?? f.DisplayTemplate));
            }
            else {
                switch (f.GridFieldType) {
                case Elvavex.Web.Models.GridFieldType.String:
                    // The cell is a link that opens the item, as in LinkColumn.
                    builder2.OpenElement(3, "a");
                    builder2.AddAttribute(4, "href", "javascript:void(0)");
                    builder2.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditItem<D>(context.Item)));
                    builder2.AddContent(6, getPropertyValue<D>(context.Item, property, null));
                    builder2.CloseElement();
                    break;
                default:
                    builder2.OpenElement(1, "span");
                    builder2.AddContent(2, getPropertyValue<D>(context.Item, property, null));
                    builder2.CloseElement();
                    break;
                }
            }
        };
    }

    /// <summary>
    /// Handles list fields whose expression could not be converted to a lambda over T. The column
    /// and its template are built for the member's declaring type, which is known only at run time.
    /// </summary>
    private RenderFragment renderDescendantColumn(Elvavex.Web.Models.EditableFieldInfo f) {
        var me = ReflectionHelper.GetMemberExpression(f.PropertyExpression!)!;
        var targetType = me.Member.DeclaringType!;
        object[] templateArgs = [f, f.PropertyExpression!];
        // templateArgs goes by ref because the helper's signature needs it; the result is the
        // template<D> fragment for the declaring type.
        object? columnTemplate = ReflectionHelper.InvokeGeneric(GetType(), this, [targetType],"template", ref templateArgs);
        return builder => {
            // DevGridColumn is closed over the run-time type, and its parameters are set by name.
            builder.OpenComponent(1, typeof(DevGridColumn<>).MakeGenericType([targetType]));
            builder.AddAttribute(2, "Property", f.PropertyExpression);
            builder.AddAttribute(3, "Title", f.Title);
            builder.AddAttribute(4, "Sortable", f.AllowSort);
            builder.AddAttribute(5, "AllowFilter", f.AllowFilter);
            builder.AddAttribute(6, "ColumnTemplate", columnTemplate);
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Builds grid columns from the Editable's list fields, skipping fields with no
    /// PropertyExpression. Without an Editable it renders an error div naming T instead.
    /// </summary>
    public RenderFragment EditableListFields() {
        if (Editable == null) return builder => {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "error");
            builder.AddContent(3, "Editable is not defined for ");
            builder.AddContent(4, typeof(T).ToString());
            builder.CloseElement();
        };
        
        var context = new EditableContext { ModuleKey = Config?.ModuleKey, ForCreate = false };
        return builder => {
            foreach (var f in Editable.ListFields(context).Where(it => it.PropertyExpression != null)) {
                // The expression is used directly when it is already typed over T, and converted
                // otherwise. If conversion returns null, the field goes through
                // renderDescendantColumn.
                var p = (f.PropertyExpression as Expression<Func<T, object?>>) ?? ReflectionHelper.GetFuncMemberExpression<T, object?>(f.PropertyExpression!, true);
                if (p != null) {
                    builder.OpenComponent<DevGridColumn<T>>(0);
                    builder.AddComponentParameter(1, "Property", p);
                    builder.AddComponentParameter(2, "Title", f.Title);
                    builder.AddComponentParameter(3, "ColumnTemplate", template<T>(f, p));
                    builder.AddComponentParameter(4, "Sortable", f.AllowSort);
                    builder.AddComponentParameter(5, "AllowFilter", f.AllowFilter);
                    builder.CloseComponent();
                }
                else {
                    builder.AddContent(6, renderDescendantColumn(f));
                }
            }
        };
    }

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree; the refresh calls after delete, save,
    /// create and search all use it.
    /// </summary>
    protected DevGrid<T>? grid;
    /// <summary>
    /// Bound to the search input; getData reads it only for ContentBase types.
    /// </summary>
    protected string? searchString;

    /// <summary>
    /// Renders an empty div when adding is off or no Editable exists; otherwise a primary button
    /// with a plus icon that calls CreateItem.
    /// </summary>
    public RenderFragment RenderDefaultButtons() => builder => {
        builder.OpenElement(0,"div");
        if (Editable!=null && AllowAdd) {
            builder.OpenComponent<Button>(1);
            builder.AddComponentParameter(2, "Clicked", EventCallback.Factory.Create(this, new Func<Task>(CreateItem)));
            builder.AddComponentParameter(3, "Color", Color.Primary);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(builder2 => {
                builder2.OpenComponent<Icon>(5);
                builder2.AddComponentParameter(6, "Name", IconName.Plus);
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// The search box appears only when AllowSearch is true. The grid's Columns slot renders the
    /// caller's Columns fragment with this page as context.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if (AllowSearch) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "search-box");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "name", "search");
            builder.AddAttribute(5, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, searchEnter));
            // FormatValue, the onchange binder and SetUpdatesAttributeName together bind the input
            // both ways, and searchString is written on change rather than on each keystroke.
            builder.AddAttribute(6, "value", BindConverter.FormatValue(searchString));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, value => searchString = value, searchString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, doSearch));
            builder.OpenComponent<Icon>(11);
            builder.AddComponentParameter(12, "Class", "mr-2");
            builder.AddComponentParameter(13, "Name", IconName.Search);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenComponent<DevGrid<T>>(14);
        builder.AddComponentParameter(15, "OnGetDataAsync", new Func<GetDataContext<T>, Task<IEnumerable<T>>>(getData));
        builder.AddComponentParameter(16, "PagingType", PageAdminOptions?.PagingType ?? default(GridPaging));
        // A null options object would give page size 0; OnInitializedAsync normally prevents this
        // by creating defaults.
        builder.AddComponentParameter(17, "PageSize", PageAdminOptions?.PageSize ?? 0);
        builder.AddAttribute(18, "Columns", (RenderFragment)(builder2 => builder2.AddContent(19, Columns?.Invoke(this))));
        builder.AddComponentReferenceCapture(20, value => grid = (DevGrid<T>)value);
        builder.CloseComponent();
    }
}
