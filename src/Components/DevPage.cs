/*
 * Lays out a page as one Blazorise card inside a single row and column. The caller supplies a
 * title, a description, and optional header and body fragments as parameters. FullHeader controls
 * whether the standard title and subtitle are drawn or the header fragment alone fills the card
 * header.
 */
#pragma warning disable 1591

namespace Elvavex.BlazorAdmin.Components
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.CompilerServices;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.RenderTree;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Blazorise;

    /// <summary>
    /// Takes all of its content from the parameters below; no state is kept between renders.
    /// </summary>
    public class DevPage : ContentsComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Row>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<Column>(2);
                __builder2.AddAttribute(3, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Card>(4);
                    // Margin.Is4.OnY applies Blazorise's size-4 margin to the top and bottom of
                    // the card only.
                    __builder3.AddComponentParameter(5, "Margin", RuntimeHelpers.TypeCheck(Margin.Is4.OnY));
                    __builder3.AddAttribute(6, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<CardHeader>(7);
                        __builder4.AddAttribute(8, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            // When FullHeader is false, which is the default, the title goes into
                            // an h3 with the description as subtitle; when it is true, both are
                            // left out.
                            if (!FullHeader)
                            {
                                __builder5.OpenComponent<CardTitle>(9);
                                __builder5.AddAttribute(10, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenElement(11, "h3");
                                    __builder6.AddContent(12, Title);
                                    __builder6.CloseElement();
                                }));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(13, "\r\n                ");
                                __builder5.OpenComponent<CardSubtitle>(14);
                                __builder5.AddAttribute(15, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.AddContent(16, Description);
                                }));
                                __builder5.CloseComponent();
                            }
                            // The Header fragment is added in both cases, after the title and
                            // subtitle when they are shown. A null Header adds nothing.
                            __builder5.AddContent(17, Header);
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(18, "\r\n            ");
                        __builder4.OpenComponent<CardBody>(19);
                        __builder4.AddAttribute(20, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            // The body shows only the Content fragment, so a page with no Content
                            // gets an empty card body.
                            __builder5.AddContent(21, Content);
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        [Parameter]
        public string Title { get; set; }
        /// <summary>
        /// Defaults to false, so callers that omit it get the built-in title and subtitle.
        /// </summary>
        [Parameter]
        public bool FullHeader { get; set; } = false;
        [Parameter]
        public string Description { get; set; }
        [Parameter]
        public RenderFragment Header { get; set; }
        [Parameter]
        public RenderFragment Content { get; set; }
    }
}
#pragma warning restore 1591
