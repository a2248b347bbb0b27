/*
 * Renders the modal dialog and the toast stack for a component that derives from ModalBase, where
 * the state lives. When currentModal is set, BuildRenderTree draws it first through renderModal,
 * then always draws the toast container from toastMessages. renderModal turns a ModalWindow into a
 * Blazorise Modal with a header, a body and a footer. The header close button and the footer
 * buttons call CloseModal, and custom dropdown items call customAction, so visibility and results
 * are handled by the base class. Toast double-clicks and close clicks go back to each toast's own
 * StopTimer and Close.
 */
#pragma warning disable 1591

namespace Elvavex.BlazorAdmin.Components
{
    using System;
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.CompilerServices;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.RenderTree;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Blazorise;
    using Elvavex.Web;
    using Elvavex.Web.Models;
    using Elvavex.BlazorAdmin.Models;

    /// <summary>
    /// Holds no fields of its own, so everything it renders (currentModal, toastMessages,
    /// IsVisible, message and the helper methods) comes from ModalBase, and a re-render picks up
    /// whatever the base class holds at that moment.
    /// </summary>
    public class DevModal : ModalBase
    {
        /// <summary>
        /// The integer passed to each builder call is a fixed sequence number for that source
        /// position, which Blazor's diffing uses to match old and new frames, so they stay constant
        /// inside loops and branches rather than counting up at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // With no current modal, only the toast container is emitted.
            if (currentModal != null)
            {
                __builder.AddContent(0, renderModal(currentModal));
            }
            // The outer polite live region and its inner div are emitted even when there are no
            // toasts, so the container is always in the DOM; both are closed after the loop.
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "toasts");
            __builder.AddAttribute(3, "aria-live", "polite");
            __builder.AddAttribute(4, "aria-atomic", "true");
            __builder.OpenElement(5, "div");

                // ToArray takes a snapshot, so the loop walks a separate array rather than the
                // live collection while it builds frames.
                foreach (var toast in toastMessages.ToArray())
                {

            __builder.OpenElement(6, "div");
            // The toast's Level name is lowercased into a modifier class; for example, a level
            // named Warning yields "toast fade show toast-warning".
            __builder.AddAttribute(7, "class", "toast fade show toast-" + toast.Level.ToString().ToLower());
            __builder.AddAttribute(8, "role", "alert");
            __builder.AddAttribute(9, "aria-live", "assertive");
            __builder.AddAttribute(10, "aria-atomic", "true");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "toast-header");
            __builder.OpenElement(13, "strong");
            __builder.AddAttribute(14, "class", "mr-auto");
            // Double-clicking the title calls the toast's StopTimer; the lambda captures this
            // iteration's toast, so each header acts on its own entry.
            __builder.AddAttribute(15, "ondblclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => toast.StopTimer()));
            __builder.AddContent(16, getToastTypeTitle(toast.Level));
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n                    ");
            __builder.OpenElement(18, "small");
            __builder.AddAttribute(19, "class", "text-muted");
            // Shows the time the toast was added as 24-hour hours, minutes and seconds.
            __builder.AddContent(20, toast.Added.ToString("HH:mm:ss"));
            __builder.CloseElement();
            __builder.AddMarkupContent(21, "\r\n                    ");
            __builder.OpenElement(22, "button");
            __builder.AddAttribute(23, "type", "button");
            __builder.AddAttribute(24, "class", "ml-2 mb-1 close");
            __builder.AddAttribute(25, "data-dismiss", "toast");
            __builder.AddAttribute(26, "aria-label", "Close");
            // The close button calls Close on its own toast rather than editing toastMessages
            // here.
            __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => toast.Close()));
            __builder.AddMarkupContent(28, "<span aria-hidden=\"true\">×</span>");
            __builder.CloseElement();
            __builder.CloseElement();
                // A null or empty Text leaves out the body element entirely.
                if (!string.IsNullOrEmpty(toast.Text))
                {
                    __builder.OpenElement(29, "div");
                    __builder.AddAttribute(30, "class", "toast-body");
                    // Wrapping in MarkupString inserts Text as raw HTML, without the encoding a
                    // plain string would get.
                    __builder.AddContent(31, new MarkupString(toast.Text));
                    __builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(toast.Detail))
                {
                    __builder.OpenElement(32, "div");
                    __builder.AddAttribute(33, "class", "toast-info");
                    // Detail is written as raw HTML into an element hidden by an inline style, so
                    // it is in the DOM but not displayed; whitespace-only Detail is skipped.
                    __builder.AddAttribute(34, "style", "display: none");
                    __builder.AddContent(35, new MarkupString(toast.Detail));
                    __builder.CloseElement();
                }
            __builder.CloseElement();

            }

            __builder.CloseElement();
            __builder.CloseElement();
        }
        /// <summary>
        /// Returns a deferred fragment, so the modal argument is captured and its options are read
        /// only when Blazor renders the fragment, not when renderModal is called.
        /// </summary>
        protected RenderFragment renderModal(ModalWindow modal) => __builder2 =>
        {
            __builder2.OpenComponent<Modal>(36);
            // Visibility is driven by the base class's IsVisible, not by the modal object.
            __builder2.AddComponentParameter(37, "Visible", RuntimeHelpers.TypeCheck(IsVisible));
            // Any close the Modal starts itself is cancelled while IsVisible is true, so the
            // dialog can only go away once the base class has set IsVisible to false.
            __builder2.AddComponentParameter(38, "Closing", (Action<ModalClosingEventArgs>)(e => e.Cancel = IsVisible));
            // A CssClass from the options always wins; otherwise a modal that is not currentModal
            // gets " modal-hidden". The call in BuildRenderTree passes currentModal, so there the
            // fallback gives an empty string.
            __builder2.AddComponentParameter(39, "Class", RuntimeHelpers.TypeCheck(modal.ModalOptions?.CssClass ?? (modal != currentModal ? " modal-hidden" : "")));
            __builder2.AddAttribute(40, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenElement(41, "div");
                // getModalClass and getModalSize take no argument, so both depend on base-class
                // state rather than on this modal parameter.
                __builder3.AddAttribute(42, "class", "modal-dialog-centered " + getModalClass());
                __builder3.OpenComponent<ModalContent>(43);
                __builder3.AddComponentParameter(44, "Size", RuntimeHelpers.TypeCheck(getModalSize()));
                __builder3.AddAttribute(45, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.OpenComponent<ModalHeader>(46);
                    __builder4.AddAttribute(47, "ChildContent", (RenderFragment)(__builder5 =>
                    {
                        __builder5.OpenComponent<ModalTitle>(48);
                        __builder5.AddAttribute(49, "ChildContent", (RenderFragment)(__builder6 =>
                        {
                            __builder6.OpenElement(50, "div");
                            __builder6.AddAttribute(51, "class", "title");
                            __builder6.AddContent(52, modal.ModalOptions?.Title);
                            __builder6.CloseElement();
                            // A null ModalOptions or an empty description leaves out the
                            // description block; when present it is cast to MarkupString and
                            // rendered as raw HTML.
                            if (!string.IsNullOrEmpty(modal.ModalOptions?.Description))
                            {
                                __builder6.OpenElement(53, "div");
                                __builder6.AddAttribute(54, "class", "description");
                                __builder6.AddContent(55, (MarkupString)modal.ModalOptions?.Description);
                                __builder6.CloseElement();
                            }
                        }));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(56, "\r\n                        ");
                        __builder5.OpenComponent<CloseButton>(57);
                        // The header X closes through CloseModal with no value and the Close
                        // button type, the same path the footer buttons use.
                        __builder5.AddComponentParameter(58, "Clicked", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, async () =>
                        {
                            await CloseModal(null, ModalButtonType.Close);
                        })));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(59, "\r\n                    ");
                    __builder4.OpenComponent<ModalBody>(60);
                    __builder4.AddAttribute(61, "ChildContent", (RenderFragment)(__builder5 =>
                    {
                        // A Content fragment on the modal takes precedence over the content in the
                        // options.
                        if (modal.Content != null)
                        {
                            __builder5.AddContent(62, modal.Content);
                        }
                        else
                        {
                            // String content from the options is inserted as raw HTML; any other
                            // value, including null, goes to AddContent as it is.
                            if (modal.ModalOptions?.Content is string)
                            {
                                __builder5.AddContent(63, (MarkupString)(string)modal.ModalOptions?.Content);
                            }
                            else
                            {
                                __builder5.AddContent(64, modal.ModalOptions?.Content);
                            }
                        }
                        // When an editable object is attached, its editableRender fragment is
                        // appended below the normal content.
                        if (modal.editable != null)
                        {
                            __builder5.AddContent(65, modal.editableRender);
                        }
                    }));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(66, "\r\n                    ");
                    __builder4.OpenComponent<ModalFooter>(67);
                    __builder4.AddAttribute(68, "ChildContent", (RenderFragment)(__builder5 =>
                    {
                        // The info box is emitted even with no message, so its column keeps its
                        // place in the footer layout.
                        __builder5.OpenElement(69, "div");
                        __builder5.AddAttribute(70, "class", "info-box col");
                        if (message != null)
                        {
                            __builder5.OpenElement(71, "div");
                            // The class comes from the message level name run through
                            // FormatAsClassname and then lowercased, giving "message level-" plus
                            // that result.
                            __builder5.AddAttribute(72, "class", "message level-" + Elvavex.Helpers.StringHelper.FormatAsClassname(message.Level.ToString()).ToLower());
                            __builder5.AddContent(73, message.Message);
                            __builder5.CloseElement();
                        }
                        __builder5.CloseElement();
                        if (modal.ModalOptions != null)
                        {
                            // The null-conditional Any compared with true treats both a null and
                            // an empty CustomActions list as no dropdown.
                            if (modal.ModalOptions.CustomActions?.Any() == true)
                            {
                                __builder5.OpenComponent<Dropdown>(74);
                                __builder5.AddComponentParameter(75, "Direction", RuntimeHelpers.TypeCheck(Direction.Up));
                                __builder5.AddAttribute(76, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenComponent<DropdownToggle>(77);
                                    __builder6.AddComponentParameter(78, "Color", RuntimeHelpers.TypeCheck(Color.Secondary));
                                    __builder6.AddAttribute(79, "ChildContent", (RenderFragment)(__builder7 =>
                                    {
                                        __builder7.AddMarkupContent(80, "\r\n                                        Akce záznamu\r\n                                    ");
                                    }));
                                    __builder6.CloseComponent();
                                    __builder6.AddMarkupContent(81, "\r\n                                    ");
                                    __builder6.OpenComponent<DropdownMenu>(82);
                                    __builder6.AddAttribute(83, "ChildContent", (RenderFragment)(__builder7 =>
                                    {
                                        // The order of the checks matters: link actions are tested
                                        // first, so a link action whose Action is null still
                                        // renders as a link, and only non-link actions with no
                                        // Action become dividers.
                                        foreach (var ca in modal.ModalOptions.CustomActions)
                                        {
                                            if (ca is EditableLinkAction linkAction)
                                            {
                                                __builder7.OpenComponent<DropdownItem>(84);
                                                __builder7.AddAttribute(85, "ChildContent", (RenderFragment)(__builder8 =>
                                                {
                                                    __builder8.OpenElement(86, "a");
                                                    __builder8.AddAttribute(87, "href", linkAction.Url);
                                                    __builder8.AddAttribute(88, "target", linkAction.Target);
                                                    __builder8.AddContent(89, ca.Title);
                                                    __builder8.CloseElement();
                                                }));
                                                __builder7.CloseComponent();
                                            }
                                            else if (ca.Action == null)
                                            {
                                                __builder7.OpenComponent<DropdownDivider>(90);
                                                __builder7.CloseComponent();
                                            }
                                            else
                                            {
                                                __builder7.OpenComponent<DropdownItem>(91);
                                                __builder7.AddComponentParameter(92, "Clicked", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create<object>(this, async e =>
                                                {
                                                    // The handler reads currentModal when it is clicked,
                                                    // not the modal argument, so it passes whichever
                                                    // modal is current at that moment.
                                                    await customAction(ca, currentModal);
                                                })));
                                                __builder7.AddAttribute(93, "ChildContent", (RenderFragment)(__builder8 =>
                                                {
                                                    __builder8.AddContent(94, ca.Title);
                                                }));
                                                __builder7.CloseComponent();
                                            }
                                        }
                                    }));
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                            }
                            // Each entry becomes one footer button, in the order the Buttons
                            // collection enumerates, and the key is used as the button's id.
                            foreach (var kvp in modal.ModalOptions.Buttons)
                            {
                                __builder5.OpenComponent<Button>(95);
                                __builder5.AddComponentParameter(96, "id", kvp.Key);
                                __builder5.AddComponentParameter(97, "Class", RuntimeHelpers.TypeCheck(getButtonClass(kvp.Value.Type)));
                                __builder5.AddComponentParameter(98, "Clicked", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, async () =>
                                {
                                    // Every footer button closes through CloseModal with no value,
                                    // and its Type is cast to ModalButtonType. Each iteration
                                    // captures its own kvp, so each button reports its own type.
                                    await CloseModal(null, (ModalButtonType)kvp.Value.Type);
                                })));
                                __builder5.AddAttribute(99, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.AddContent(100, kvp.Value.Title);
                                }));
                                __builder5.CloseComponent();
                            }
                        }
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
        };
    }
}
#pragma warning restore 1591
