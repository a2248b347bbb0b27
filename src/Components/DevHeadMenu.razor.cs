/*
 * Builds the application's top navigation bar by writing the Blazorise render tree by hand,
 * re-reading the shared State on every render. A dark Bar holds a start section with a Home link
 * and one DevBarItem per head item. An end section follows with one DevBarItem per right-hand item
 * and then a DevProgress.
 */
using System.CodeDom;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Text.Unicode;
using System.Xml.XPath;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.BlazorAdmin.Components;
using Elvavex.BlazorAdmin.State;
using Elvavex.SysAdmin.Models;
using Elvavex.BlazorAdmin.Models;


namespace Elvavex.BlazorAdmin.Components;
public class DevHeadMenu : DevComponentBase<AppState> {

    /// <summary>
    /// Filled by dependency injection before rendering; the null! initializer only silences the
    /// nullable warning.
    /// </summary>
    [Inject]
    NavigationResolver urlResolver { get; set; } = null!;

    /// <summary>
    /// Sequence numbers mark source positions, not output order, so each loop reuses the same pair
    /// for every item. That is how Blazor's diff expects loops. New frames need fresh numbers that
    /// don't clash with existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<Bar>(0);
        builder.AddComponentParameter(1, "Class", "app-bar");
        builder.AddComponentParameter(2, "Breakpoint", Breakpoint.Desktop);
        builder.AddComponentParameter(3, "Background", Background.Secondary);
        builder.AddComponentParameter(4, "ThemeContrast", ThemeContrast.Dark);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(barContent => {
            barContent.OpenComponent<BarMenu>(6);
            barContent.AddAttribute(7, "ChildContent", (RenderFragment)(menuContent => {
                menuContent.OpenComponent<BarStart>(8);
                menuContent.AddAttribute(9, "ChildContent", (RenderFragment)(startContent => {
                    startContent.OpenComponent<BarItem>(10);
                    startContent.AddAttribute(11, "ChildContent", (RenderFragment)(itemContent => {
                        itemContent.OpenComponent<BarLink>(12);
                        // The Home target is resolved on every render, so it follows whatever the
                        // resolver returns for "/".
                        itemContent.AddComponentParameter(13, "To", urlResolver.GetUrl("/"));
                        itemContent.AddAttribute(14, "ChildContent", (RenderFragment)(linkContent => {
                            linkContent.AddContent(15, "Home");
                        }));
                        itemContent.CloseComponent();
                    }));
                    startContent.CloseComponent();
                    // An empty Items list leaves the Home link as the start section's only entry.
                    foreach (NavItem item in State.HeadNavItems.Items) {
                        startContent.OpenComponent<DevBarItem>(16);
                        startContent.AddComponentParameter(17, "Item", item);
                        startContent.CloseComponent();
                    }
                }));
                menuContent.CloseComponent();
                menuContent.AddMarkupContent(18, "\r\n            ");
                menuContent.OpenComponent<BarEnd>(19);
                menuContent.AddAttribute(20, "ChildContent", (RenderFragment)(endContent => {
                    foreach (NavItem item in State.HeadNavItems.RightItems) {
                        endContent.OpenComponent<DevBarItem>(21);
                        endContent.AddComponentParameter(22, "Item", item);
                        endContent.CloseComponent();
                    }
                    // DevProgress is placed after the right-hand items, so it is always the last
                    // element of the end section.
                    endContent.OpenComponent<DevProgress>(23);
                    endContent.CloseComponent();
                }));
                menuContent.CloseComponent();
            }));
            barContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

}
