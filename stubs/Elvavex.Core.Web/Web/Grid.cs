// Stand-in for the framework: the data grid (sortable headers, paging, row actions) and the context its data delegate gets.
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using Elvavex.Contents;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Web.Components
{
    /// <summary>How the grid pages its rows; None shows every row.</summary>
    public enum GridPaging
    {
        None,
        Buttons
    }

    /// <summary>A column that reads one property of the row.</summary>
    public interface IPropertyAccessor<T>
    {
        Expression<Func<T, object>> Property { get; }
        string Title { get; }
        bool AllowFilter { get; }
        bool Sortable { get; }
        string GetName();
    }

    /// <summary>What a cell template gets: the row item and the grid.</summary>
    public class ColumnTemplateModel<T>
    {
        public ColumnTemplateModel(T item, object grid)
        {
            Item = item;
            Grid = grid;
        }

        public T Item { get; }
        public object Grid { get; }
    }

    public enum ColumnActionType
    {
        Edit,
        Delete
    }

    /// <summary>One page of rows together with the count of all rows.</summary>
    public class PagedList<T> : IEnumerable<T>
    {
        private readonly T[] items;

        public PagedList(T[] items, int page, int pageSize, int totalCount)
        {
            this.items = items ?? [];
            Page = page;
            PageSize = pageSize;
            TotalCount = totalCount;
        }

        public int Page { get; }
        public int PageSize { get; }
        public int TotalCount { get; }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>What the grid knows of a column whatever its item type.</summary>
    public interface IDevGridColumn
    {
        string Title { get; }
        bool CanSort { get; }
        ListSortDirection? InitialSort { get; }
        RenderFragment RenderCell(object item);
    }

    /// <summary>What columns and actions see of the grid they sit in.</summary>
    public interface IDevGrid
    {
        void AddColumn(IDevGridColumn column);
        void RemoveColumn(IDevGridColumn column);
        void AddAction(IDevGridAction action);
        void RemoveAction(IDevGridAction action);
        Task RefreshAsync(bool toFirstPage = false, bool keepSort = true);
        IEnumerable LoadedItems { get; }
    }

    public interface IDevGridAction
    {
        string Title { get; }
        Task RunAsync();
    }

    /// <summary>
    /// A table whose columns come from the Columns child content. Rows come from OnGetDataAsync,
    /// which is called again on each sort, page change and refresh.
    /// </summary>
    public class DevGrid<TItem> : ComponentBase, IDevGrid
    {
        [Parameter] public Func<GetDataContext<TItem>, Task<IEnumerable<TItem>>> OnGetDataAsync { get; set; }
        [Parameter] public GridPaging PagingType { get; set; }
        [Parameter] public int PageSize { get; set; }
        [Parameter] public RenderFragment Columns { get; set; }
        [Parameter] public RenderFragment Actions { get; set; }
        [Parameter] public string Class { get; set; }

        private readonly List<IDevGridColumn> columns = new();
        private readonly List<IDevGridAction> actions = new();
        private List<TItem> rows = new();
        private IEnumerable loaded;
        private IDevGridColumn sortColumn;
        private ListSortDirection direction = ListSortDirection.Ascending;
        private int page;
        private int totalCount;
        private bool loading;
        private string error;

        /// <summary>The columns that read a property, typed over the grid's item type.</summary>
        public IEnumerable<IPropertyAccessor<TItem>> GridColumns => columns.Select(toAccessor).Where(it => it != null);

        public IEnumerable LoadedItems => loaded;

        public IReadOnlyList<TItem> Items => rows;

        protected virtual string gridClass => "dev-grid";

        protected bool paged => PagingType != GridPaging.None && PageSize > 0;

        protected int pageCount => paged ? Math.Max(1, (totalCount + PageSize - 1) / PageSize) : 1;

        public void AddColumn(IDevGridColumn column)
        {
            if (columns.Contains(column)) return;
            columns.Add(column);
            if (sortColumn == null && column.InitialSort != null && column.CanSort)
            {
                sortColumn = column;
                direction = column.InitialSort.Value;
            }
        }

        public void RemoveColumn(IDevGridColumn column)
        {
            columns.Remove(column);
            if (sortColumn == column) sortColumn = null;
        }

        public void AddAction(IDevGridAction action)
        {
            if (!actions.Contains(action)) actions.Add(action);
        }

        public void RemoveAction(IDevGridAction action) => actions.Remove(action);

        /// <summary>Loads the rows again; a new search goes back to the first page.</summary>
        public async Task RefreshAsync(bool toFirstPage = false, bool keepSort = true)
        {
            if (toFirstPage) page = 0;
            if (!keepSort) sortColumn = null;
            await loadAsync();
            await InvokeAsync(StateHasChanged);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The columns register while the first render runs, so the first load waits for it.
            if (firstRender) await RefreshAsync();
        }

        private async Task loadAsync()
        {
            if (OnGetDataAsync == null) return;
            var context = new GetDataContext<TItem>
            {
                Sort = sortColumn == null ? null : toAccessor(sortColumn),
                Direction = direction,
                Page = paged ? page : 0,
                PageSize = paged ? PageSize : int.MaxValue,
                Grid = this
            };
            loading = true;
            error = null;
            try
            {
                var result = await OnGetDataAsync(context) ?? Enumerable.Empty<TItem>();
                loaded = result;
                rows = result.ToList();
                totalCount = result is PagedList<TItem> pl ? pl.TotalCount : rows.Count;
                if (paged && page > 0 && page >= pageCount)
                {
                    // The last page became empty (for example after a delete): show the one before.
                    page = pageCount - 1;
                    await loadAsync();
                }
            }
            catch (Exception ex)
            {
                rows = new();
                totalCount = 0;
                error = ex.Message;
            }
            finally
            {
                loading = false;
            }
        }

        private static IPropertyAccessor<TItem> toAccessor(IDevGridColumn column)
        {
            if (column is IPropertyAccessor<TItem> own) return own.Property == null ? null : own;
            if (column is IRetypableColumn other) return other.ForType<TItem>();
            return null;
        }

        private async Task sortBy(IDevGridColumn column)
        {
            if (!column.CanSort) return;
            if (sortColumn == column) direction = direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            else
            {
                sortColumn = column;
                direction = ListSortDirection.Ascending;
            }
            page = 0;
            await RefreshAsync();
        }

        private async Task goToPage(int newPage)
        {
            page = Math.Clamp(newPage, 0, pageCount - 1);
            await RefreshAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The columns and actions render nothing; they only register with the grid.
            builder.OpenComponent<CascadingValue<IDevGrid>>(0);
            builder.AddComponentParameter(1, "Value", (IDevGrid)this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(4, Columns);
                b.AddContent(5, Actions);
            }));
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", (gridClass + " " + Class).Trim());
            if (actions.Count > 0)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "dev-grid-actions mb-2");
                foreach (var action in actions)
                {
                    builder.OpenElement(10, "button");
                    builder.AddAttribute(11, "type", "button");
                    builder.AddAttribute(12, "class", "btn btn-primary btn-sm mr-1");
                    builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action.RunAsync));
                    builder.AddContent(14, action.Title);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            if (error != null)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "alert alert-danger");
                builder.AddContent(17, error);
                builder.CloseElement();
            }
            builder.OpenElement(18, "table");
            builder.AddAttribute(19, "class", "table table-sm table-hover");
            builder.OpenElement(20, "thead");
            builder.OpenElement(21, "tr");
            foreach (var column in columns)
            {
                builder.OpenElement(22, "th");
                if (column.CanSort)
                {
                    builder.AddAttribute(23, "class", "sortable" + (column == sortColumn ? (direction == ListSortDirection.Ascending ? " sort-asc" : " sort-desc") : ""));
                    builder.AddAttribute(24, "style", "cursor:pointer");
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sortBy(column)));
                }
                builder.AddContent(26, column.Title);
                if (column == sortColumn) builder.AddContent(27, direction == ListSortDirection.Ascending ? " ▲" : " ▼");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(28, "tbody");
            if (rows.Count == 0)
            {
                builder.OpenElement(29, "tr");
                builder.OpenElement(30, "td");
                builder.AddAttribute(31, "colspan", Math.Max(1, columns.Count));
                builder.AddAttribute(32, "class", "text-muted");
                builder.AddContent(33, loading ? "Načítám..." : "Žádné záznamy");
                builder.CloseElement();
                builder.CloseElement();
            }
            foreach (var row in rows)
            {
                builder.OpenElement(34, "tr");
                foreach (var column in columns)
                {
                    builder.OpenElement(35, "td");
                    builder.AddContent(36, column.RenderCell(row));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            if (paged && pageCount > 1)
            {
                builder.OpenElement(37, "ul");
                builder.AddAttribute(38, "class", "pagination pagination-sm");
                for (int i = 0; i < pageCount; i++)
                {
                    int target = i;
                    builder.OpenElement(39, "li");
                    builder.AddAttribute(40, "class", "page-item" + (i == page ? " active" : ""));
                    builder.OpenElement(41, "a");
                    builder.AddAttribute(42, "class", "page-link");
                    builder.AddAttribute(43, "href", "javascript:void(0)");
                    builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => goToPage(target)));
                    builder.AddContent(45, i + 1);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    /// <summary>The grid for content items kept in a repository.</summary>
    public class DevContentGrid<TItem> : DevGrid<TItem>
    {
        protected override string gridClass => "dev-grid dev-content-grid";
    }

    /// <summary>A column over a base type of the grid's items, turned into one over the items' type.</summary>
    internal interface IRetypableColumn
    {
        IPropertyAccessor<TTarget> ForType<TTarget>();
    }

    internal class PropertyAccessor<T> : IPropertyAccessor<T>
    {
        public Expression<Func<T, object>> Property { get; init; }
        public string Title { get; init; }
        public bool AllowFilter { get; init; }
        public bool Sortable { get; init; }
        public string Name { get; init; }
        public string GetName() => Name;
    }

    /// <summary>
    /// A column reading Property; ColumnTemplate, when given, renders the cell instead of the value.
    /// T may be a base type of the grid's items.
    /// </summary>
    public class DevGridColumn<TItem> : ComponentBase, IDevGridColumn, IPropertyAccessor<TItem>, IRetypableColumn, IDisposable
    {
        [CascadingParameter] public IDevGrid ParentGrid { get; set; }
        [Parameter] public Expression<Func<TItem, object>> Property { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public RenderFragment<ColumnTemplateModel<TItem>> ColumnTemplate { get; set; }
        [Parameter] public ListSortDirection? InitialSort { get; set; }
        [Parameter] public bool AllowFilter { get; set; }
        [Parameter] public bool Sortable { get; set; } = true;
        [Parameter] public Func<IQueryable<TItem>, DbContext, ListSortDirection, IQueryable<TItem>> CustomSort { get; set; }

        private Func<TItem, object> compiled;
        private Expression<Func<TItem, object>> compiledFrom;

        public bool CanSort => Sortable && Property != null;

        public string GetName() => Property == null ? Title : memberName(Property.Body) ?? Title;

        protected override void OnInitialized() => ParentGrid?.AddColumn(this);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }

        public virtual RenderFragment RenderCell(object item) => builder =>
        {
            var typed = (TItem)item;
            if (ColumnTemplate != null) builder.AddContent(0, ColumnTemplate(new ColumnTemplateModel<TItem>(typed, ParentGrid)));
            else builder.AddContent(1, FormatValue(GetValue(typed)));
        };

        public object GetValue(TItem item)
        {
            if (Property == null || item == null) return null;
            if (compiledFrom != Property)
            {
                compiled = Property.Compile();
                compiledFrom = Property;
            }
            try { return compiled(item); }
            catch (NullReferenceException) { return null; }
        }

        protected static string FormatValue(object value) => value switch
        {
            null => "",
            DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("d.M.yyyy") : d.ToString("d.M.yyyy H:mm"),
            bool b => b ? "ano" : "ne",
            _ => value.ToString()
        };

        IPropertyAccessor<TTarget> IRetypableColumn.ForType<TTarget>()
        {
            if (this is IPropertyAccessor<TTarget> same) return same;
            if (Property == null || !typeof(TItem).IsAssignableFrom(typeof(TTarget))) return null;
            var parameter = Expression.Parameter(typeof(TTarget), Property.Parameters[0].Name);
            var body = new ParameterSwap(Property.Parameters[0], parameter).Visit(Property.Body);
            return new PropertyAccessor<TTarget>
            {
                Property = Expression.Lambda<Func<TTarget, object>>(body, parameter),
                Title = Title,
                AllowFilter = AllowFilter,
                Sortable = Sortable,
                Name = GetName()
            };
        }

        private static string memberName(Expression body)
        {
            while (body is UnaryExpression u) body = u.Operand;
            return (body as MemberExpression)?.Member.Name;
        }

        public void Dispose() => ParentGrid?.RemoveColumn(this);

        private class ParameterSwap(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
        {
            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : base.VisitParameter(node);
        }
    }

    /// <summary>A column for one field of an editable: the field's title and value.</summary>
    public class DevGridFieldColumn<TItem> : DevGridColumn<TItem>
    {
        [Parameter] public EditableFieldInfo Field { get; set; }

        protected override void OnParametersSet()
        {
            if (string.IsNullOrEmpty(Title)) Title = Field?.Title;
            base.OnParametersSet();
        }

        public override RenderFragment RenderCell(object item)
        {
            if (ColumnTemplate == null && Field?.DisplayTemplate != null)
                return builder => builder.AddContent(0, (MarkupString)Field.FormatTemplate(item, Field.DisplayTemplate));
            if (ColumnTemplate != null || Field == null || Property != null) return base.RenderCell(item);
            return builder => builder.AddContent(0, FormatValue(Field.GetValue<object>(item)));
        }
    }

    /// <summary>
    /// Edit and delete buttons for each row. Edit opens the item in the editable dialog; delete
    /// takes the item out of the list the data delegate returned. A stored item (IPersistable) is
    /// saved after the edit and removed on delete. AfterAction runs after each.
    /// </summary>
    public class DevGridActionColumn<TItem> : DevGridColumn<TItem>
    {
        [Parameter] public Func<ColumnTemplateModel<TItem>, ColumnActionType, Task<bool>> AfterAction { get; set; }
        [Parameter] public bool AllowEdit { get; set; } = true;
        [Parameter] public bool AllowDelete { get; set; } = true;
        [Inject] private IModalService modalService { get; set; }

        protected override void OnParametersSet()
        {
            Sortable = false;
            base.OnParametersSet();
        }

        public override RenderFragment RenderCell(object item) => builder =>
        {
            var model = new ColumnTemplateModel<TItem>((TItem)item, ParentGrid);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dev-grid-row-actions text-nowrap");
            if (AllowEdit)
            {
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "type", "button");
                builder.AddAttribute(4, "class", "btn btn-sm btn-light mr-1");
                builder.AddAttribute(5, "title", "Upravit");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => edit(model)));
                builder.AddMarkupContent(7, "<i class=\"fas fa-edit\"></i>");
                builder.CloseElement();
            }
            if (AllowDelete)
            {
                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "type", "button");
                builder.AddAttribute(10, "class", "btn btn-sm btn-light");
                builder.AddAttribute(11, "title", "Smazat");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => delete(model)));
                builder.AddMarkupContent(13, "<i class=\"fas fa-trash\"></i>");
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        private async Task edit(ColumnTemplateModel<TItem> model)
        {
            await modalService.EditableAsync<TItem>("Upravit", null, new EditableContext(model.Item), async (b, _) =>
            {
                if (b && model.Item is Elvavex.Persistency.IPersistable p) Elvavex.Helpers.PersistableHelper.Save(p);
                if (b) await afterAction(model, ColumnActionType.Edit);
                return true;
            });
        }

        private async Task delete(ColumnTemplateModel<TItem> model)
        {
            await modalService.ShowConfirmAsync("Smazat záznam", "Opravdu chcete smazat záznam?", async answer =>
            {
                if (answer == ModalButtonType.Yes)
                {
                    if (ParentGrid?.LoadedItems is IList list && !list.IsReadOnly && !list.IsFixedSize) list.Remove(model.Item);
                    if (model.Item is Elvavex.Persistency.IPersistable p) Elvavex.Helpers.PersistableHelper.Remove(p);
                    await afterAction(model, ColumnActionType.Delete);
                }
                return true;
            });
        }

        private async Task afterAction(ColumnTemplateModel<TItem> model, ColumnActionType action)
        {
            if (AfterAction != null) await AfterAction(model, action);
            if (ParentGrid != null) await ParentGrid.RefreshAsync();
        }
    }

    /// <summary>A button above the grid; OnAction gets the grid.</summary>
    public class DevGridAction<TItem> : ComponentBase, IDevGridAction, IDisposable
    {
        [CascadingParameter] public IDevGrid ParentGrid { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public Func<DevGrid<TItem>, Task> OnAction { get; set; }

        protected override void OnInitialized() => ParentGrid?.AddAction(this);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }

        public Task RunAsync() => OnAction == null ? Task.CompletedTask : OnAction((DevGrid<TItem>)ParentGrid);

        public void Dispose() => ParentGrid?.RemoveAction(this);
    }
}

namespace Elvavex.Web.Services
{
    /// <summary>What the grid asks its data delegate for: sort, direction and page.</summary>
    public class GetDataContext<T>
    {
        public IPropertyAccessor<T> Sort { get; set; }
        public ListSortDirection Direction { get; set; } = ListSortDirection.Ascending;
        /// <summary>Zero-based page index.</summary>
        public int Page { get; set; }
        public int PageSize { get; set; } = int.MaxValue;
        public string RepositoryName { get; set; }
        public object Grid { get; set; }
        /// <summary>Narrows the repository query (a list page's own filter and its search).</summary>
        public Func<IQueryable<T>, DbContext, IQueryable<T>> CustomFilter { get; set; }
    }

    /// <summary>Reads grid pages of content items from a repository database.</summary>
    public class DevGridService
    {
        public async Task<IEnumerable<T>> GetRepositoryData<T>(GetDataContext<T> context) where T : class
        {
            var repository = context.RepositoryName ?? "base";
            if (typeof(ContentBase).IsAssignableFrom(typeof(T))) RepositoryService.EnsureTable(typeof(T), repository);
            using var db = RepositoryDbContext.Create(repository);
            IQueryable<T> query = db.Set<T>();
            if (context.CustomFilter != null) query = context.CustomFilter(query, db);
            return await GetPageAsync(query, context);
        }

        /// <summary>Sorts and pages a query as the context asks; the result knows the total count.</summary>
        public async Task<IEnumerable<T>> GetPageAsync<T>(IQueryable<T> query, GetDataContext<T> context) where T : class
        {
            if (context.Sort?.Property != null)
                query = context.Direction == ListSortDirection.Ascending ? query.OrderBy(context.Sort.Property) : query.OrderByDescending(context.Sort.Property);
            int total = query is IAsyncEnumerable<T> ? await query.CountAsync() : query.Count();
            var paged = context.PageSize == int.MaxValue ? query : query.Skip(context.Page * context.PageSize).Take(context.PageSize);
            var items = paged is IAsyncEnumerable<T> ? await paged.ToArrayAsync() : paged.ToArray();
            return new PagedList<T>(items, context.Page, context.PageSize, total);
        }
    }
}

namespace Elvavex.Web.Models.Admin
{
    /// <summary>Options of an admin list page: paging, repository and an own data query.</summary>
    public class PageAdminOptions<T>
    {
        public GridPaging PagingType { get; set; } = GridPaging.Buttons;
        public int PageSize { get; set; } = 100;
        public string RepositoryName { get; set; }
        public Func<DevGridService, DevGrid<T>, GetDataContext<T>, Task<IEnumerable<T>>> OnGetData { get; set; }
    }
}
