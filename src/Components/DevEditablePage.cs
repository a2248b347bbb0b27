/*
 * Renders an admin page that lists items of type T from an injected persistence service in a
 * DevEditableGrid, with a search box above the grid. On initialization it reads grid options from
 * the injected IEditable<T>, binds the list, create, update and delete delegates to that service,
 * and resolves Site and Repository either from SiteName or from the shared AppState. Typing in the
 * search box calls Search, which filters the full list and pushes the result into the grid
 * reference captured while rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elvavex;
using Elvavex.BlazorAdmin;
using Elvavex.Contents;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.BlazorAdmin.State;
using Elvavex.Helpers;

namespace Elvavex.BlazorAdmin.Components
{
    [Layout(typeof(Elvavex.BlazorAdmin.Shared.MainLayout))]
    public partial class DevEditablePage<T> : DevComponentBase<AppState> where T : IPersistable
    {
        [Inject] private IPersistableService<T> manager { get; set; } = null!;
        [Inject] private NavigationManager navigation { get; set; } = null!;
        [Inject] private IEditable<T> editable{ get; set; } =null!;

        /// <summary>
        /// Lowercase term of the last applied search; null or empty means the grid currently shows
        /// the unfiltered list.
        /// </summary>
        private string? lastSearch;
        /// <summary>
        /// Assigned in OnInitialized before the first render, since BuildRenderTree reads its grid
        /// title and description.
        /// </summary>
        protected EditableOptions options = null!;
        [Parameter] public Func<IEnumerable<T>> FullList {get;set;} = null!;
        [Parameter] public Action<T> Delete {get;set;} = null!;
        [Parameter] public Action<T, Dictionary<string, object>> Update {get;set;} = null!;
        [Parameter] public Action<T, Dictionary<string, object>> Create {get;set;} = null!;

        [Parameter] public string? SiteName { get; set; }

        protected DevEditableGrid<T>? grid { get; set; }

        public Site Site { get; set; } = null!;
        public Repository Repository { get; set; } =null!;
        /// <summary>
        /// When T has a parent, only items whose Parent compares equal to the given parent are
        /// kept, so a null parent yields items with no parent.
        /// </summary>
        protected virtual IEnumerable<T> getList(T? parent) {
            var lst = manager.All(createDummy("*"));
            if (typeof(ISitePersistableWithParent).IsAssignableFrom(typeof(T))) {
                lst = lst.Where(it => ((ISitePersistableWithParent)it!).Parent==(ISitePersistableWithParent? ) parent);
            }
            return lst;
        }
        protected override void OnInitialized() {
            base.OnInitialized();
            options=editable.GetOptions(new EditableContext());
            // These assignments replace whatever was passed for these parameters, routing every
            // grid action through the injected service.
            FullList=()=>manager.All(createDummy("*"));
            Delete = (item) => manager.Remove(preAction(item), true);
            Create = (item,d) => manager.Add(preAction(item));
            Update = (item,d) => manager.Save(preAction(item));
            // A SiteName parameter takes precedence and supplies the repository through the site's
            // Repository value; otherwise both come from the current AppState.
            if (!string.IsNullOrEmpty(SiteName)) {
                Site=new Site(SiteName).AsActual()!;
                if (!string.IsNullOrEmpty(Site.Repository))
                    Repository=new Repository(Site.Repository).AsActual()!;
            }else {
                if(!string.IsNullOrEmpty(State.CurrentRepository))
                    Repository=new Repository(State.CurrentRepository).AsActual()!;
                if(!string.IsNullOrEmpty(State.CurrentSite))
                    Site=new Site(State.CurrentSite).AsActual()!;
            }
          
        }
        [Parameter] public bool SiteRequired { get; set; } = false;

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // Runs after OnInitialized has resolved Site, and forceLoad makes the browser do a
            // full page load of the cluster page.
            if (SiteRequired && Site == null)
            {
                 navigation.NavigateTo("/adminapp/cluster", true);
            }
        }
        private bool find(T item, IEnumerable<EditableFieldInfo> fields, string term) {
            foreach(var f in fields) {
                var v = f.GetValue(item);
                if (v!=null) {
                    // Both sides are lowercased (the term in Search), so matching is
                    // case-insensitive and succeeds when any one field contains the term.
                    var sVal=v.ToString()!.ToLower();
                    if (sVal.Contains(term)) return true;
                }
            }
            return false;
        }
        protected virtual void Search(string term) {
            // Terms shorter than three characters clear the filter once: after "abc", typing "ab"
            // resets to the full list and sets lastSearch to empty, so a following "a" returns at
            // once.
            if(string.IsNullOrEmpty(term) || term.Length<3) {
                if (string.IsNullOrEmpty(lastSearch)) return;
                term="";
            }
            var fields = editable.GetFields(null);
            lastSearch = term = term.ToLower();
            var items = FullList();
            if (!string.IsNullOrEmpty(term)) {
                items = items.Where(it => find(it, fields, term));
            }
            // The grid reference is set by the capture in renderGrid, so this relies on the grid
            // having rendered before any text is typed.
            grid!.UpdateList(items);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed constants that Blazor uses to diff renders, and they stay
            // distinct across the nested fragments below.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "editable-page");
            builder.OpenComponent<DevPage>(2);
            builder.AddComponentParameter(3, "Title", options.GridTitle);
            builder.AddComponentParameter(4, "Description", options.GridDescription);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)renderPageContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void renderPageContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ContentProperty>(6);
            builder.AddComponentParameter(7, "Name", "Header");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)renderHeader);
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\r\n\r\n\r\n        ");
            builder.OpenComponent<ContentProperty>(15);
            builder.AddComponentParameter(16, "Name", "Content");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)renderGrid);
            builder.CloseComponent();
        }

        private void renderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "box-right sm-3");
            builder.OpenComponent<Blazorise.TextEdit>(11);
            builder.AddComponentParameter(12, "Placeholder", "Search...");
            builder.AddComponentParameter(13, "TextChanged", EventCallback.Factory.Create<string>(this, (string val) => Search(val)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void renderGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DevEditableGrid<T>>(18);
            builder.AddComponentParameter(19, "FullList", FullList);
            builder.AddComponentParameter(20, "Editable", editable);
            builder.AddComponentParameter(21, "Create", Create);
            builder.AddComponentParameter(22, "Update", Update);
            builder.AddComponentParameter(23, "Delete", Delete);
            // Stores the rendered grid instance so Search can call UpdateList on it directly.
            builder.AddComponentReferenceCapture(24, value => grid = (DevEditableGrid<T>)value);
            builder.CloseComponent();
        }
    }
}
