/*
 * Passes Blazorise validation into the component base's validation callback. The Blazorise
 * ValidatorEventArgs is wrapped, so handlers see the shared IValidatorEventArgs shape, and nothing
 * runs when no handler is set.
 */
using Blazorise;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.BlazorAdmin.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.BlazorAdmin.Components
{
    public class BlazoriseEditableContentComponentBase : EditableContentComponentBase
    {
        protected void OnBlazoriseValidation(ValidatorEventArgs e)
        {
            if (this.OnValidation != null)
            {
                var w = new ValidatorEventArgsWrapper(e);
                this.OnValidation(w);
            }
        }


    }

}
