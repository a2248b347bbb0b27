/*
 * Adapts a Blazorise ValidatorEventArgs to IValidatorEventArgs. Every member reads and writes
 * through to the wrapped object, so what a handler sets reaches Blazorise. Valid maps the
 * three-state status onto a nullable bool.
 */
using Blazorise;
using Elvavex.Web.Components;
using System.Collections.Generic;

namespace Elvavex.BlazorAdmin.Models
{
    public class ValidatorEventArgsWrapper : IValidatorEventArgs
    {
        private ValidatorEventArgs args;
        public ValidatorEventArgsWrapper(ValidatorEventArgs args)
        {
            this.args = args;
        }

        public object Value => args.Value;

        public bool? Valid { 
            get
            {
                
                switch (args.Status)
                {
                    case ValidationStatus.Error:
                        return false;
                    case ValidationStatus.Success:
                        return true;
                    // Any status other than Error or Success reads as null, meaning undecided.
                    case ValidationStatus.None:
                    default:
                        return null;
                }
            }
            // This is the inverse of the getter: null sets None, true sets Success and false sets
            // Error, so a value round-trips.
            set => args.Status = value == null ? ValidationStatus.None : (value == true ? ValidationStatus.Success : ValidationStatus.Error);
        }

        public string ErrorText { get => args.ErrorText; set => args.ErrorText = value; }
        public IEnumerable<string> MemberNames { get => args.MemberNames; set => args.MemberNames = value; }
    }

}
