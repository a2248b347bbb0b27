// Stand-in for the framework: validations of editable fields.
using System.Net.Mail;

namespace Elvavex.Web.Models
{
    /// <summary>A check of a field value; ErrorMessage is shown when it fails.</summary>
    public interface IValidation
    {
        string ErrorMessage { get; }
        Task<bool> Validate(EditableFieldInfo field, object value, object target);
    }

    public class ValidationBase : IValidation
    {
        readonly Func<EditableFieldInfo, object, object, Task<bool>> validation;

        public string ErrorMessage { get; set; }

        public ValidationBase(Func<EditableFieldInfo, object, object, Task<bool>> validation, string errorMessage)
        {
            this.validation = validation;
            ErrorMessage = errorMessage;
        }

        public ValidationBase(Func<EditableFieldInfo, object, object, bool> validation, string errorMessage)
            : this((f, v, t) => Task.FromResult(validation(f, v, t)), errorMessage)
        {
        }

        public virtual Task<bool> Validate(EditableFieldInfo field, object value, object target) => validation(field, value, target);
    }

    /// <summary>The value is given: not null and not an empty or white string.</summary>
    public class NotNullValidation : ValidationBase
    {
        public NotNullValidation(string errorMessage)
            : base((f, v, t) => v != null && !(v is string s && string.IsNullOrWhiteSpace(s)), errorMessage)
        {
        }
    }

    /// <summary>An empty value or a valid e-mail address.</summary>
    public class EmailValidation : ValidationBase
    {
        public EmailValidation(string errorMessage)
            : base((f, v, t) => v == null || (v is string s && (s == "" || ValidateEmail(s))), errorMessage)
        {
        }

        public static bool ValidateEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email) || email.Trim() != email) return false;
            if (!MailAddress.TryCreate(email, out var address) || address.Address != email) return false;
            var at = email.LastIndexOf('@');
            return at > 0 && email.IndexOf('.', at) > at + 1 && !email.EndsWith(".");
        }
    }
}
