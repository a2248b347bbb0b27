/*
 * Renders one site as a node of a site tree and recursively renders a DevClusterItem for each
 * child site the SiteManager returns. Clicking the site name stores it as the selected site in the
 * app state and navigates to the cluster page. A popup menu offers take offline or online, delete,
 * create subsite and edit. Those actions send their SiteManager work through
 * menuAsyncWithProgress, which runs it on a background task between start and stop progress
 * actions. Afterwards some actions reload or clear Item on the renderer's context so the node
 * shows the stored state. Two local flags control whether children and the menu are open.
 */
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.BlazorAdmin.State;
using Elvavex.BlazorAdmin.State.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Helpers;

namespace Elvavex.BlazorAdmin.Components
{
    public class DevClusterItem : ComponentBase
    {
        /// <summary>
        /// A null Item renders nothing; the delete action sets it to null once the site is removed.
        /// </summary>
        [Parameter]
        public Site Item { get; set; }

        /// <summary>
        /// Children start out shown, while the menu starts hidden until the arrow icon is clicked.
        /// </summary>
        private bool expanded = true;
        private bool menuExpanded = false;

        [Inject]
        private IStateStore<AppState> appState { get; set; } = null;
        [Inject]
        private SiteManager manager { get; set; } = null;
        [Inject]
        private IStateStore<ProgressState> progressStore { get; set; } = null;

        /// <summary>
        /// Queries the manager on every read. BuildRenderTree reads it twice per render, once for
        /// Any and once in the loop, so the child list reflects the manager's current state.
        /// </summary>
        IEnumerable<Site> subSites
        {
            get
            {
                return manager.ChildSites(Item);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Item == null)
                return;

            // Read once per render; it picks the "unpublished" class and whether the menu offers
            // Take offline or Take online.
            bool online = manager.IsOnline(Item);

            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "tree-node clearfix active");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "map-item " + (online ? "" : "unpublished"));

            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "href", "javascript: void(0);");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, selectSite));
            builder.AddAttribute(7, "title", Item.Name);
            builder.OpenElement(8, "span");
            builder.AddContent(9, Item.Name);
            builder.AddContent(10, " ");
            // Example: Name "shop" with DisplayName "Shop" renders "shop (Shop)"; with an empty
            // DisplayName it renders "shop" followed by a trailing space.
            builder.AddContent(11, string.IsNullOrEmpty(Item.DisplayName) ? "" : "(" + Item.DisplayName + ")");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "arrow trigger");

            builder.OpenElement(15, "ul");
            // menuExpanded is flipped by the icon's click handler and reset to false by
            // menuAsyncWithProgress after any menu action.
            builder.AddAttribute(16, "class", menuExpanded ? " expanded" : "");
            builder.AddMarkupContent(17, "<li><a href=\"javascript: void(0);\" target=\"_blank\">Preview</a></li>");

            builder.OpenElement(18, "li");
            builder.OpenElement(19, "a");
            builder.AddAttribute(20, "href", "javascript: void(0);");
            builder.AddAttribute(21, "title", "New sub site");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, createSubsite));
            builder.AddContent(23, "Create a subsite");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "li");
            builder.OpenElement(26, "a");
            builder.AddAttribute(27, "href", "javascript: void(0);");
            builder.AddAttribute(28, "title", "Edit");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, edit));
            builder.AddContent(30, "Edit");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "li");
            builder.OpenElement(33, "a");
            builder.AddAttribute(34, "href", "javascript: void(0);");
            builder.AddAttribute(35, "class", "delete-site-link");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, deleteSite));
            builder.AddContent(37, "Delete");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(39, "<li><a href>Import database</a></li>");

            if (online)
            {
                builder.OpenElement(40, "li");
                builder.OpenElement(41, "a");
                builder.AddAttribute(42, "href", "javascript: void(0);");
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, takeOffline));
                builder.AddContent(44, "Take offline");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(45, "li");
                builder.OpenElement(46, "a");
                builder.AddAttribute(47, "href", "javascript: void(0);");
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, takeOnline));
                builder.AddContent(49, "Take online");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(51, "i");
            builder.AddAttribute(52, "class", "far fa-arrow-alt-circle-right");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { menuExpanded = !menuExpanded; }));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The expander and the nested list are rendered only when the site has children, so
            // leaf sites show no plus or minus icon.
            if (subSites.Any())
            {
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "expander");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { expanded = !expanded; }));
                builder.OpenElement(57, "i");
                // Example: expanded true gives "fas  fa-minus" with a double space, while false
                // gives "fas fa-plus".
                builder.AddAttribute(58, "class", "fas " + (expanded ? " fa-minus" : "fa-plus"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "children " + (expanded ? " expanded" : ""));
                builder.OpenElement(62, "ul");
                foreach (var child in subSites)
                {
                    // Each child gets its own component instance, so every node keeps its own
                    // expanded and menu flags.
                    builder.OpenComponent<DevClusterItem>(63);
                    builder.AddComponentParameter(64, "Item", child);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Starts the progress at once, then runs the action on a new background task and returns
        /// without waiting. While the action runs, the menu closes and the node re-renders. After
        /// the action, the stop action is dispatched whether or not it threw.
        /// </summary>
        private void menuAsyncWithProgress(string title, Action action)
        {
            progressStore.Dispatch(new StartProgressAction() { Title = title, Undetermined = true });

            new Task(() =>
            {
                // If the action throws, the error is shown and the progress stops all the same.
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    // The task is off the renderer's context, so the error dialog is opened
                    // through InvokeAsync.
                    InvokeAsync(() => modalService.ShowExceptionAsync(ex));
                }
                progressStore.Dispatch(new StopProgressAction(null));
                // Re-renders after the work so state read during rendering, such as the online
                // status and child sites, is fetched again.
                InvokeAsync(() => StateHasChanged());
            }).Start();

            // Runs right after the task starts, not when it ends.
            menuExpanded = false;
            StateHasChanged();
        }

        protected void takeOffline()
        {
            menuAsyncWithProgress("Taking site offline...", () =>
            {
                manager.Offline(Item);
                // Item is replaced with a fresh copy loaded by its full name so the node shows the
                // stored state after the change; on the renderer's context, which reads it.
                InvokeAsync(() => Item = new Site(Item.FullName).AsActual<Site>(false));
            });
        }

        protected void takeOnline()
        {
            menuAsyncWithProgress("Taking site online...", () =>
            {
                manager.Online(Item);
                // The reload happens after Online returns, on the renderer's context, as in
                // takeOffline.
                InvokeAsync(() => Item = new Site(Item.FullName).AsActual<Site>(false));
            });
        }

        [Inject]
        private Elvavex.Web.IModalService modalService { get; set; } = null;
        [Inject]
        private NavigationManager navigation { get; set; } = null;

        protected async Task deleteSite()
        {
            // The prompt names the site by DisplayName when it has one, otherwise by Name, and
            // always adds FullName.
            await modalService.ShowConfirmAsync("Delete site", $"Realy delete site '{(string.IsNullOrEmpty(Item.DisplayName) ? Item.Name : Item.DisplayName)}' ({Item.FullName})", result =>
            {
                if (result == Web.ModalButtonType.Yes)
                {
                    // The delete runs only after the user answers yes; any other button does nothing.
                    // The removed site's node then renders nothing (cleared between renders).
                    menuAsyncWithProgress("Delete site...", () => { manager.Remove(Item, true); InvokeAsync(() => Item = null); });
                }

                // The callback returns a completed task with true for every button, whether or not
                // the delete ran.
                return Task.FromResult(true);
            });
        }
        protected void createSubsite()
        {
            var newSite = new Site(Item, "");
            // The dialog call is not awaited; createSubsite returns once it is opened, and the add
            // happens in the callback.
            modalService.EditableAsync<Site>("New site", null, new Web.Models.EditableContext(newSite), (b, site) =>
            {
                if (b)
                {
                    // On confirm, the site from the dialog gets its SiteName and is added.
                    site.SiteName = site.FullName;
                    // After Add the node re-renders, and since subSites queries the manager again,
                    // the new child can appear under this node.
                    menuAsyncWithProgress("Creating site...", () => manager.Add(site));
                }

                return Task.FromResult<bool>(true);
            });
        }
        protected async Task edit()
        {
            // The edit context wraps Item itself. On confirm, Item's SiteName is set from the
            // dialog site's FullName, and the dialog's site is then saved in the background.
            await modalService.EditableAsync<Site>("Edit site", null, new Web.Models.EditableContext(Item), (b, site) =>
            {
                if (b)
                {
                    Item.SiteName = site.FullName;
                    menuAsyncWithProgress("Updating site...", () => manager.Save(site));
                }

                return Task.FromResult<bool>(true);
            });
        }

        protected void selectSite()
        {
            // The site is dispatched before navigating, so it is already in the app state when the
            // cluster page opens.
            appState.Dispatch(new SelectSiteAction(Item));

            navigation.NavigateTo("/adminapp/sitecluster");
        }
    }
}
