/*
 * Renders a spinner link for a bar and a modal dialog that shows the progress held in
 * ProgressState. The modal's visibility follows State.IsProgress on each render. The spinner link
 * reopens the modal and the header close button hides it, both through modalRef, which the
 * renderer fills in after the modal is first rendered. Inside the modal, the title, the progress
 * bar, the info text and the description all come from the state, so progress reported through
 * that state appears here when the component renders again.
 */
using Blazorise;
using Elvavex.BlazorAdmin.State;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Elvavex.BlazorAdmin.Components
{
    /// <summary>
    /// Progress manager
    /// </summary>
    public class DevProgress : Elvavex.Web.Components.StateComponent<ProgressState>
    {
        /// <summary>
        /// Reference to the rendered Modal, assigned by the reference capture at the end of
        /// BuildRenderTree; it stays null until the first render completes.
        /// </summary>
        private Modal modalRef;
        /// <summary>
        /// Builds the bar link and the modal. The integer passed to each builder call is a fixed
        /// sequence number that the renderer uses to match frames between renders, so each call
        /// keeps its own number even inside callbacks and branches.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Blazorise.BarItem>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::Blazorise.BarLink>(2);
                __builder2.AddComponentParameter(3, "Class", "show-last-progress");
                __builder2.AddComponentParameter(4, "Clicked", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () =>
                {
                    // The null-conditional call covers a click that arrives before the modal
                    // reference has been captured.
                    modalRef?.Show();
                })));
                __builder2.AddAttribute(5, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.AddMarkupContent(6, "<i class=\"fas fa-spinner\"></i>");
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n\r\n");
            __builder.OpenComponent<global::Blazorise.Modal>(8);
            // Visible is read from the state on every render, so the dialog follows whether
            // progress is running rather than only the Show and Hide calls.
            __builder.AddComponentParameter(9, "Visible", State.IsProgress);
            __builder.AddAttribute(10, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(11, "div");
                __builder2.AddAttribute(12, "class", "modal-dialog  modal-dialog-centered");
                __builder2.AddAttribute(13, "role", "document");
                __builder2.OpenComponent<global::Blazorise.ModalContent>(14);
                __builder2.AddAttribute(15, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::Blazorise.ModalHeader>(16);
                    __builder3.AddAttribute(17, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<global::Blazorise.ModalTitle>(18);
                        __builder4.AddAttribute(19, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            __builder5.AddContent(20, 
                                         State.Title
                            );
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(21, "\r\n                ");
                        __builder4.OpenComponent<global::Blazorise.CloseButton>(22);
                        // Hides the dialog through the captured reference; this callback only runs
                        // from a click inside the rendered modal, by which time the reference has
                        // been assigned.
                        __builder4.AddComponentParameter(23, "Clicked", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => modalRef.Hide())));
                        __builder4.AddAttribute(24, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            __builder5.AddMarkupContent(25, "<i class=\"far fa-times-circle\"></i>");
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(26, "\r\n            ");
                    __builder3.OpenComponent<global::Blazorise.ModalBody>(27);
                    __builder3.AddAttribute(28, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenElement(29, "div");
                        __builder4.AddAttribute(30, "class", "progress");
                        __builder4.OpenElement(31, "div");
                        // With an undetermined total the bar gets the striped, animated classes,
                        // so it shows activity without a meaningful fill; otherwise the class is
                        // just "progress-bar " with a trailing space.
                        __builder4.AddAttribute(32, "class", "progress-bar " + (
                                                             State.Undetermined?"progress-bar-striped progress-bar-animated":""
                        ));
                        __builder4.AddAttribute(33, "role", "progressbar");
                        // The ARIA attributes expose the current value against a range from 0 up
                        // to State.GetMax().
                        __builder4.AddAttribute(34, "aria-valuenow", 
                                    State.GetProgress()
                        );
                        __builder4.AddAttribute(35, "aria-valuemin", "0");
                        __builder4.AddAttribute(36, "aria-valuemax", 
                                    State.GetMax()
                        );
                        // The width reads the progress value as a percent whatever GetMax returns:
                        // a value of 40 yields "width:40%".
                        __builder4.AddAttribute(37, "style", "width:" + 
                             State.GetProgress()
                         + "%");
                        // Screen-reader-only text repeats the same value, for example "40%
                        // Complete".
                        __builder4.OpenElement(38, "span");
                        __builder4.AddAttribute(39, "class", "sr-only");
                        __builder4.AddContent(40, 
                                                                     State.GetProgress()
                        );
                        __builder4.AddContent(41, "% Complete");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(42, "\r\n                \r\n\r\n                ");
                        __builder4.OpenElement(43, "div");
                        // Info text goes in a scrollable box, so long messages do not stretch the
                        // dialog.
                        __builder4.AddAttribute(44, "class", "overflow-auto progress-messages");
                        __builder4.AddContent(45, 
                                                       State.GetInfo()
                        );
                        __builder4.CloseElement();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(46, "\r\n            ");
                    __builder3.OpenComponent<global::Blazorise.ModalFooter>(47);
                    __builder3.AddAttribute(48, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(49, 
                            State.Description
                        );
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            // Stores the Modal instance in modalRef once it is rendered; the spinner click and the
            // close button both depend on it.
            __builder.AddComponentReferenceCapture(50, (__value) => {
                           modalRef = (global::Blazorise.Modal)__value;
            }
            );
            __builder.CloseComponent();
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
        }
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
        }
    }
}
