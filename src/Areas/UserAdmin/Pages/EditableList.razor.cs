/*
 * Page at "/admin/editable-list/{KeyName}". On every parameter set it builds the repository named
 * by Repository (default "base") and the Schema for KeyName through AsActual, but it renders only
 * a heading with KeyName.
 */
using Blazorise;
using Elvavex.Contents;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;

[Route("/admin/editable-list/{KeyName}")]
public class EditableList : ComponentBase
{
    [Parameter]
    public string KeyName { get; set; }
    /// <summary>
    /// Not part of the route, so it is set only when the component is used with this parameter;
    /// otherwise "base" is used.
    /// </summary>
    [Parameter]
    public string Repository { get; set; }

    Repository repo;
    Schema schema;

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);
        repo = new Repository(Repository ?? "base").AsActual();
        schema = new Schema(repo, KeyName).AsActual();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h3");
        builder.AddContent(1, "EditableList ");
        builder.AddContent(2, KeyName);
        builder.CloseElement();
    }

}
