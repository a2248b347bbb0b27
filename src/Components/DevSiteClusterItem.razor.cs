/*
 * Renders one node of a site's page tree as an li holding the page name, a drop-down action menu
 * and, when the page has subpages, a collapsible list. That list renders a DevSiteClusterItem for
 * each child, passing the same Site. The menu actions open dialogs through the modal service and
 * then run the page manager call on the thread pool through menuAsyncWithProgress. While the work
 * runs, that method reports progress through the ProgressState store, the state DevProgress
 * renders. Publish, unpublish and delete then replace Item on the renderer's context, so the node
 * redraws from the reloaded page or from nothing.
 */
using Blazorise;
using Elvavex.BlazorAdmin.State;
using Elvavex.BlazorAdmin.State.Actions;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components
{
    /// <summary>
    /// One page (page or block) in public site
    /// </summary>
    public class DevSiteClusterItem : ComponentBase
    {
        /// <summary>
        /// The page shown by this node; when it is null the node renders no markup at all.
        /// </summary>
        [Parameter] public Page Item { get; set; }
        /// <summary>
        /// Owning site, passed unchanged to each child node and used to build the subpage query and
        /// to reload pages.
        /// </summary>
        [Parameter] public Site Site { get; set; }
        [Inject] IModalService modalService { get; set; } = null;
        [Inject] NavigationManager navigation { get; set; } = null;
        [Inject] IStateStore<AppState> appState { get; set; } = null;
        [Inject] IStateStore<ProgressState> progressStore { get; set; } = null;
        [Inject] IPageManager manager { get; set; } = null;

        /// <summary>
        /// Children start expanded; the expander under the node flips this.
        /// </summary>
        private bool expanded = true;
        /// <summary>
        /// Controls whether the action menu list carries the expanded class; the arrow icon toggles
        /// it, and each action that starts work closes it again.
        /// </summary>
        private bool menuExpanded = false;
        
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Item != null)
            {
                __builder.OpenElement(0, "li");
                __builder.AddAttribute(1, "class", "tree-node clearfix active");
                __builder.OpenElement(2, "div");
                // Unpublished pages get an extra "unpublished" class on their row, so a change to
                // IsPublished after a reload shows on the next render.
                __builder.AddAttribute(3, "class", "map-item " + (
                                          Item.IsPublished?"":"unpublished"
                ));
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "title", 
                                                                                                                      Item.Name
                );
                __builder.AddContent(6, 
                                                                                                                                     Item.Name 
                );
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\r\n\r\n            ");
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "arrow trigger");
                __builder.OpenElement(10, "ul");
                __builder.AddAttribute(11, "class", 
                              menuExpanded?" expanded":""
                );
                __builder.OpenElement(12, "li");
                __builder.OpenElement(13, "a");
                // The menu anchors have an inert href and act only through their onclick handlers.
                __builder.AddAttribute(14, "href", "javascript: void(0);");
                __builder.AddAttribute(15, "title", "New subpage");
                __builder.AddAttribute(16, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                          createSubpage
                ));
                __builder.AddContent(17, "Create subpage");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n                    ");
                __builder.OpenElement(19, "li");
                __builder.OpenElement(20, "a");
                __builder.AddAttribute(21, "href", "javascript: void(0);");
                __builder.AddAttribute(22, "title", "Edit");
                __builder.AddAttribute(23, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                     edit
                ));
                __builder.AddContent(24, "Edit");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\r\n                    ");
                __builder.OpenElement(26, "li");
                __builder.OpenElement(27, "a");
                __builder.AddAttribute(28, "href", "javascript: void(0);");
                __builder.AddAttribute(29, "class", "delete-site-link");
                __builder.AddAttribute(30, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                          delete
                ));
                __builder.AddContent(31, "Delete");
                __builder.CloseElement();
                __builder.CloseElement();
                    // Only one of Publish or Unpublish is offered, chosen by the page's current
                    // IsPublished value.
                    if (Item.IsPublished)
                    {
                    __builder.OpenElement(32, "li");
                    __builder.OpenElement(33, "a");
                    __builder.AddAttribute(34, "href", "javascript: void(0);");
                    __builder.AddAttribute(35, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                          unpublish
                    ));
                    __builder.AddContent(36, "Unpublish");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    }
                    else
                    {
                    __builder.OpenElement(37, "li");
                    __builder.OpenElement(38, "a");
                    __builder.AddAttribute(39, "href", "javascript: void(0);");
                    __builder.AddAttribute(40, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                        publish
                    ));
                    __builder.AddContent(41, "Publish");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    }
                __builder.CloseElement();
                __builder.AddMarkupContent(42, "\r\n\r\n                ");
                __builder.OpenElement(43, "i");
                __builder.AddAttribute(44, "class", "far fa-arrow-alt-circle-right");
                __builder.AddAttribute(45, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                            () => menuExpanded = !menuExpanded
                ));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                 // Each use of subPages queries the manager; a page with no subpages renders
                 // neither the expander nor the children block.
                 if (subPages.Any())
                {
                __builder.OpenElement(46, "div");
                __builder.AddAttribute(47, "class", "expander");
                __builder.AddAttribute(48, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
               () => expanded = !expanded
                ));
                __builder.OpenElement(49, "i");
                __builder.AddAttribute(50, "class", "fas " + (
                                                                   expanded?" fa-minus":"fa-plus"
                ));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(51, "\r\n            ");
                __builder.OpenElement(52, "div");
                __builder.AddAttribute(53, "class", "children " + (
                                         expanded?" expanded":""
                ));
                __builder.OpenElement(54, "ul");
                     // Each child renders through this same component, so the tree recurses until
                     // it reaches a page with no subpages.
                     foreach (var p in subPages)
                    {
                        __builder.OpenComponent<global::Elvavex.BlazorAdmin.Components.DevSiteClusterItem>(55);
                        __builder.AddComponentParameter(56, "Item", p);
                        __builder.AddComponentParameter(57, "Site", Site);
                        __builder.CloseComponent();
                    }
                __builder.CloseElement();
                __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }
       
        /// <summary>
        /// Asks the manager for all pages matching a template page named "*" with Item as parent in
        /// Site; as a property, it runs the query on each access.
        /// </summary>
        IEnumerable<Page> subPages => manager.All(new Page(Site, "*", Item));
        /// <summary>
        /// Menu task in progress container
        /// </summary>
        /// <param name="title"></param>
        /// <param name="action"></param>
        private void menuAsyncWithProgress(string title, Action action)
        {
            // The start action marks the work as undetermined, so DevProgress shows the striped,
            // animated bar rather than a fill.
            progressStore.Dispatch(new StartProgressAction()
            {
                Title = title, 
                Undetermined = true
            });
            // Runs on the thread pool and is not awaited; the menu handler returns right away. If
            // the action throws, the error is shown and the progress stops all the same.
            Task t = new Task(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // The exception dialog is opened on the renderer's context, since the catch
                    // block runs on a thread-pool thread.
                    InvokeAsync(() => modalService.ShowExceptionAsync(ex));
                }
                progressStore.Dispatch(new StopProgressAction(null));
                // The re-render is marshalled onto the renderer's context for the same reason, so
                // the node redraws once the work has finished.
                InvokeAsync(() => StateHasChanged());
            });
            t.Start();
            // The menu is closed and the node re-rendered right away, before the background work
            // completes.
            menuExpanded = false;
            StateHasChanged();
        }
        protected void unpublish()
        {
            menuAsyncWithProgress("Unpublishing page...", () =>
            {
                manager.Unpublish(Item);
                // Reloads the page so IsPublished, and with it the menu choice and the unpublished
                // class, reflects the stored state; on the renderer's context, which reads it.
                InvokeAsync(() => Item = new Page(Site, Item.FullName).AsActual<Page>(false));
            });
        }
        protected void publish()
        {
            menuAsyncWithProgress("Publishing page...", () =>
            {
                manager.Publish(Item);
                // Same reload as for unpublishing, so the menu then offers Unpublish and the row
                // loses its unpublished class.
                InvokeAsync(() => Item = new Page(Site, Item.FullName).AsActual<Page>(false));
            });
        }
        protected async Task delete()
        {
            // Asks for confirmation first; the callback returns true in every branch.
            await modalService.ShowConfirmAsync("Delete site", $"Realy delete page '{Item.Name}'  ({Item.FullName}) in site {Site.FullName}", (result) =>
            {
                // Only the Yes button starts the delete; any other result just closes the dialog.
                if (result == Elvavex.Web.ModalButtonType.Yes)
                    menuAsyncWithProgress("Delete page...", () =>
                    {
                        manager.Remove(this.Item, true);
                        // The removed page's node then renders nothing (cleared between renders).
                        InvokeAsync(() => this.Item = null);
                    });
                return Task.FromResult(true);
            });
        }
        protected async Task createSubpage()
        {
            // The new page starts with an empty name and with Item as its parent, so the dialog
            // edits a child of this node.
            Page page = new Page(Site, "", Item);
            await modalService.EditableAsync<Page>("New page", null, new EditableContext(page, null, true), (b, page) =>
            {
                // Only a true b leads to the add; otherwise the callback just returns.
                if (b)
                {
                    // SiteName is set from Site.FullName before the add, whatever the dialog left
                    // in it.
                    page.SiteName = Site.FullName;
                    menuAsyncWithProgress("Creating page...", () =>
                    {
                        manager.Add(page);
                    });
                }
                return Task.FromResult(true);
            });
        }
        protected async Task edit()
        {
            // Edits this.Item through an EditableContext; the page handed to the callback is the
            // one that gets saved.
            await modalService.EditableAsync<Page>("Edit page", null, new EditableContext(this.Item), (b, page) =>
            {
                if (b)
                {
                    // As with a new page, the site name is set from Site before saving.
                    page.SiteName = Site.FullName;
                    menuAsyncWithProgress("Updating page...", () =>
                    {
                        manager.Save(page);
                    });
                }
                return Task.FromResult(true);
            });
        }
    }
}
