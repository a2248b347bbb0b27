/*
 * A modal editor for a Menu item that lets the user choose where the item links: an external URL,
 * an existing page, a newly created page, or a set of sub-pages. OnParametersSetAsync prepares the
 * state that rendering reads: the edited Menu, the two field descriptors, the editable options,
 * the menu configuration and a blank Page. It also picks the initial link kind. BuildRenderTree
 * shows a radio group bound to itemType and, below it, the inputs for the chosen kind. Field edits
 * go through change, which keeps only one of Page and Url set. The create button runs createPage,
 * which builds the page through the page manager and points the menu item at it.
 */
using Blazorise;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Editable
{
    /// <summary>
    /// Registers the component as the editable control "MenuTypeEditor", with order 50, shown in a
    /// modal.
    /// </summary>
    [EditableControl(ControlType = "MenuTypeEditor", Order =  50, ControlRender = EditableControlRenderType.Modal)]
    public class MenuTypeEditor : EditableContentComponentBase
    {
        /// <summary>
        /// The link kind chosen by the radio group; it decides which inputs BuildRenderTree shows
        /// and which branch createPage takes.
        /// </summary>
        public enum MenuItemType
        {
            /// <summary>
            /// A placeholder that OnParametersSetAsync replaces on its first pass, so the radio
            /// group never shows it.
            /// </summary>
            None,
            ExternalUrl,
            Page,
            NewPage,
            /// <summary>
            /// Offered only when the menu configuration has no RootPage and the user is a sysadmin;
            /// otherwise it shares the new-page inputs.
            /// </summary>
            SubPages
        }
        /// <summary>
        /// Kept across parameter updates: once the user picks a kind, OnParametersSetAsync keeps
        /// that choice instead of deriving it again from the content.
        /// </summary>
        protected MenuTypeEditor.MenuItemType itemType = MenuItemType.None;
        [Inject] Web.IPageManager pageManager { get; set; } = null;
        protected Menu content;
        /// <summary>
        /// Descriptors for the Menu's Page and Url properties, rebuilt on every parameter set and
        /// passed to the field editors.
        /// </summary>
        private Web.Models.EditableFieldInfo pageField;
        private Web.Models.EditableFieldInfo urlField;
        /// <summary>
        /// A scratch page holding the title typed for a new page; it is only replaced after a
        /// successful create, so the typed text survives re-renders.
        /// </summary>
        private Web.Models.Page newPage;
        private Web.Models.EditableOptions options;
        /// <summary>
        /// Loaded per site and module key; RootPage controls whether SubPages is offered and which
        /// parent new pages get, and NewPageLayout gives their layout.
        /// </summary>
        private MenuConfig menuConfig;

        /// <summary>
        /// The integer arguments are Blazor render-tree sequence numbers; they must stay fixed per
        /// call site for diffing to work.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            #pragma warning disable 1998
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "custom-edit-menu-page");
            __builder.OpenComponent<global::Blazorise.Field>(2);
            __builder.AddAttribute(3, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::Blazorise.FieldLabel>(4);
                __builder2.AddAttribute(5, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(6, "Odkaz");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(7, "\r\n        ");
                __builder2.OpenComponent<global::Blazorise.FieldBody>(8);
                __builder2.AddAttribute(9, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::Blazorise.RadioGroup<MenuTypeEditor.MenuItemType>>(10);
                    __builder3.AddComponentParameter(11, "CheckedValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>(itemType));
                    // Two-way binding: choosing a radio writes the value straight into itemType
                    // and re-renders, which switches the inputs shown below.
                    __builder3.AddComponentParameter(12, "CheckedValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => itemType = __value, itemType))));
                    __builder3.AddComponentParameter(13, "CheckedValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<MenuTypeEditor.MenuItemType>>>(() => itemType));
                    __builder3.AddAttribute(14, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::Blazorise.Radio<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>>(15);
                        __builder4.AddComponentParameter(16, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>(MenuTypeEditor.MenuItemType.ExternalUrl));
                        __builder4.AddAttribute(17, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(18, "Externí adresa");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(19, "\r\n                ");
                        __builder4.OpenComponent<global::Blazorise.Radio<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>>(20);
                        __builder4.AddComponentParameter(21, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>(MenuTypeEditor.MenuItemType.Page));
                        __builder4.AddAttribute(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(23, "Existující stránka");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(24, "\r\n                ");
                        __builder4.OpenComponent<global::Blazorise.Radio<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>>(25);
                        __builder4.AddComponentParameter(26, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>(MenuTypeEditor.MenuItemType.NewPage));
                        __builder4.AddAttribute(27, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(28, "Nová stránka");
                        }
                        ));
                        __builder4.CloseComponent();
                        // Reads menuConfig, so it needs OnParametersSetAsync to have set it first.
                        if (String.IsNullOrEmpty(menuConfig.RootPage)
                                && isSysadmin)
                        {
                            __builder4.OpenComponent<global::Blazorise.Radio<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>>(29);
                            __builder4.AddComponentParameter(30, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.MenuItemType>(MenuTypeEditor.MenuItemType.SubPages));
                            __builder4.AddAttribute(31, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.AddMarkupContent(32, "Podstránky");
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            // Picks the inputs under the radio group. Page and ExternalUrl edit the Menu itself
            // and call change on edit. NewPage and SubPages edit the scratch newPage's title and
            // offer a create button instead.
            switch (itemType)
            {
                case MenuTypeEditor.MenuItemType.Page:
                    __Blazor.Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.TypeInference.CreateEditableField_0(__builder, 33, 34, Editable, 35, pageField, 36, content, 37, Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, change));
                    break;
                case MenuTypeEditor.MenuItemType.ExternalUrl:
                    __Blazor.Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.TypeInference.CreateEditableField_1(__builder, 38, 39, Editable, 40, urlField, 41, content, 42, Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, change));
                    break;
                case MenuTypeEditor.MenuItemType.NewPage:
                case MenuTypeEditor.MenuItemType.SubPages:
                    // Binds the title input to newPage rather than to content, so nothing on the
                    // menu item changes until createPage runs.
                    __Blazor.Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor.TypeInference.CreateEditableField_2(__builder, 43, 44, newPage, 45, (System.Linq.Expressions.Expression<System.Func<Elvavex.Web.Models.Page, System.Object>>)(it => it.PageTitle));
                    __builder.OpenElement(46, "div");
                    __builder.AddAttribute(47, "class", "form-group");
                    __builder.AddMarkupContent(48, "<label></label>\r\n                ");
                    __builder.OpenComponent<global::Blazorise.Button>(49);
                    // The button creates the page and then closes the modal, or only re-renders
                    // when autosave is off; see createPage.
                    __builder.AddComponentParameter(50, "Clicked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, createPage)));
                    __builder.AddComponentParameter(51, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Blazorise.Color>(global::Blazorise.Color.Primary));
                    __builder.AddAttribute(52, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddMarkupContent(53, "Vytvořit a zavřít");
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    break;
            }
            __builder.CloseElement();
            #pragma warning restore 1998
        }
        /// <summary>
        /// The base call runs first, so site, Target and Editable are set before they are read
        /// below.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Made only once, so a title typed before a parameter update is not lost.
            if (newPage == null)
                newPage = new Web.Models.Page(site, "");

            content = (Menu)Target;

            itemType = (itemType != MenuItemType.None ? itemType : !String.IsNullOrEmpty(content.Page) ? MenuItemType.Page : MenuItemType.ExternalUrl);
            // The cast assumes the supplied editable describes Menu objects; the field helpers
            // below need the typed interface.
            var ed = (Web.Models.IEditable<Menu>)Editable;

            // Both fields use the "base" group. The page field gets a page picker limited to the
            // current site by its full name.
            pageField = ed.ContentField(it => it.Page, "base").WithTitle("Stránka v systému").WithEditor<Elvavex.WebModules.Editables.Editors.PageSelect>(a => a.SiteName = site?.FullName);
            urlField = ed.ContentField(it => it.Url, "base").WithTitle("Externí adresa");

            // Only AllowAutosave is read from these options, in createPage.
            options = ed.GetOptions(new Web.Models.EditableContext(content, null, false, null));

            // AsActual(false) is applied to a config keyed by this site's full name and the
            // context's module key.
            menuConfig = new MenuConfig()
            {
                SiteName = site.FullName,
                ModuleKey = EditableContext.ModuleKey
            }.AsActual(false);
        }

        /// <summary>
        /// Called after either field edits the Menu. It enforces that a menu item links either to a
        /// page or to a URL, never both.
        /// </summary>
        protected void change()
        {
            var itemProp = itemType == MenuItemType.Page ? content.Page : content.Url;
            // When the chosen field is empty, nothing is cleared or saved, so the other target
            // stays in place.
            if (!String.IsNullOrEmpty(itemProp))
            {
                switch (itemType)
                {
                    case MenuItemType.Page:
                        content.Url = null;
                        break;
                        case MenuItemType.ExternalUrl:
                        content.Page = null;
                        break;
                }
                // Saves right away, whether or not the surrounding editor autosaves.
                content.Save();
            }
        }
        /// <summary>
        /// Creates one page or a sub-page tree from newPage, links the menu item to it and resets
        /// the editor for another use.
        /// </summary>
        protected async Task createPage()
        {
            // Wraps the whole step so an exception thrown by the page manager is reported through
            // the modal service.
            await Web.Helpers.ExceptionHelper.RunWithTry(modalService, async () => {
                newPage.PageType = Web.Models.PageType.Node;
                // With a configured root page, the new page goes under it, in the site named by
                // newPage. Without one, no parent is set here.
                if (!String.IsNullOrEmpty(menuConfig.RootPage))
                {
                    newPage.Parent = new Web.Models.Page(new Elvavex.Sites.Site(newPage.SiteName), menuConfig.RootPage);
                }

                // CreateSubPages receives newPage without the configured NewPageLayout. Both
                // branches replace newPage with the page the manager returns, whose FullName is
                // used next.
                if (itemType == MenuItemType.SubPages)
                {
                    newPage = pageManager.CreateSubPages(newPage);
                }
                else
                {
                    newPage.Layout = menuConfig.NewPageLayout;
                    newPage = pageManager.CreateNewPage(newPage);
                }

                // Points the menu item at the created page and saves. Url is not cleared here.
                content.Page = newPage.FullName;
                content.Save();

                // Resets the scratch page and switches to Page, so if the modal stays open it
                // shows the picker with the new page selected.
                newPage = new Web.Models.Page(site, "");
                itemType = MenuItemType.Page;

                // With autosave the modal closes. Otherwise a re-render is requested through
                // InvokeAsync, so it runs on the renderer's context.
                if (options.AllowAutosave)
                    await modalService.CloseAsync(Web.ModalButtonType.Close);
                else
                    await InvokeAsync(StateHasChanged);
            }, true);
        }
    }
}
