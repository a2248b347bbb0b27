/*
 * Blazor component whose only member is an optional Name parameter.
 */
using Microsoft.AspNetCore.Components;

namespace Elvavex.BlazorAdmin.Components;

public class ContentProperty : ComponentBase
{
    [Parameter]
    public string? Name { get; set; }
}
