/*
 * Abstract Blazor state component base for reference types that adds nothing further.
 */
using Elvavex.Web.Components;
using Microsoft.AspNetCore.Components;

namespace Elvavex.BlazorAdmin.Components;

public abstract class DevComponentBase<T> : StateComponent<T> where T : class
{
    protected DevComponentBase()
    {
    }
}
