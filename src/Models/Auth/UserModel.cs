/*
 * Holds a user account for the admin forms. It is created empty for a new user, or copied from an
 * AccountUser together with a list of roles.
 */
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Identity;

namespace Elvavex.BlazorAdmin.Models.Auth
{
    public class UserModel
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string Password { get; set; }
        public string[] Roles { get; set; }

        public UserModel()
        {
        }

        /// <summary>
        /// Password is left unset, and roles come from the caller, so calling with no roles gives
        /// an empty array.
        /// </summary>
        public UserModel(AccountUser user, params string[] roles)
        {
            this.UserName = user.UserName;
            this.Email = user.Email;
            this.FullName = user.FullName;
            Roles = roles;
        }

    }

}
