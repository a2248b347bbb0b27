/*
 * Holds one navigation item, supplied by the parent component as a parameter.
 */
using Elvavex.SysAdmin.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.BlazorAdmin.Components;

public class DevMenuItem : ComponentBase
{
    [Parameter]
    public NavItem Item { get; set; }

}
