using Elvavex.Web.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Components.Front;

public class DevApp:ElvavexAppBase
{
    /// <summary>
    /// Renders nothing by itself; the behaviour comes from ElvavexAppBase.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
