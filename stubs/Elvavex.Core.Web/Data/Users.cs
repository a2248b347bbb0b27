// Stand-in for the framework: user accounts (ASP.NET Identity on EF Core SQLite in the data folder), the auth service and the admin attributes.
using System.Security.Claims;
using Elvavex.Web.Models;
using Elvavex.Web.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Web.Models
{
    /// <summary>A user account.</summary>
    public class AccountUser : IdentityUser
    {
        public string FullName { get; set; }
        public DateTime UtcCreationDate { get; set; } = DateTime.UtcNow;
    }
}

namespace Elvavex.Authentication
{
    /// <summary>The accounts database (<c>{data}/accounts.db</c>).</summary>
    public class AccountDbContext : IdentityDbContext<AccountUser>
    {
        public AccountDbContext(DbContextOptions<AccountDbContext> options) : base(options) { }

        public static string DatabasePath => Path.Combine(Environment.Current.CmsDataPhysicalPath, "accounts.db");
    }

    /// <summary>The signed-in user, sign-in and sign-out.</summary>
    public interface IElvavexAuthService
    {
        bool IsLogged();
        string LoggedUsername();
        bool IsInRole(string role);
        bool IsAdmin();
        bool IsSysAdmin();
        Task<AccountUser> GetLoggedUserAsync();

        /// <summary>Signs in with a user name and password; false when they do not match.</summary>
        Task<bool> SignInAsync(string userName, string password, bool remember = false);
        Task SignOutAsync();
    }

    /// <summary>
    /// Reads the user from the Blazor authentication state when there is one, else from the HTTP
    /// request; signs in and out through Identity's SignInManager (which needs the HTTP request).
    /// </summary>
    public class ElvavexAuthService : IElvavexAuthService
    {
        private readonly IServiceProvider services;
        private readonly IHttpContextAccessor httpContextAccessor;

        public ElvavexAuthService(IServiceProvider services, IHttpContextAccessor httpContextAccessor)
        {
            this.services = services;
            this.httpContextAccessor = httpContextAccessor;
        }

        protected ClaimsPrincipal User
        {
            get
            {
                var provider = services.GetService(typeof(AuthenticationStateProvider)) as AuthenticationStateProvider;
                if (provider != null)
                {
                    try
                    {
                        var task = provider.GetAuthenticationStateAsync();
                        if (task.IsCompleted) return task.Result.User;
                    }
                    catch (InvalidOperationException) { }
                }
                return httpContextAccessor?.HttpContext?.User ?? new ClaimsPrincipal(new ClaimsIdentity());
            }
        }

        public bool IsLogged() => User.Identity?.IsAuthenticated == true;

        public string LoggedUsername() => IsLogged() ? User.Identity.Name : null;

        public bool IsInRole(string role) => IsLogged() && User.IsInRole(role);

        public bool IsAdmin() => IsInRole(AuthHelper.WebAdminRole) || IsInRole(AuthHelper.SystemAdminRole);

        public bool IsSysAdmin() => IsInRole(AuthHelper.SystemAdminRole);

        public async Task<AccountUser> GetLoggedUserAsync()
        {
            var name = LoggedUsername();
            if (name == null) return null;
            var users = (UserManager<AccountUser>)services.GetService(typeof(UserManager<AccountUser>));
            return await users.FindByNameAsync(name);
        }

        public async Task<bool> SignInAsync(string userName, string password, bool remember = false)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password)) return false;
            var signIn = (SignInManager<AccountUser>)services.GetService(typeof(SignInManager<AccountUser>));
            var result = await signIn.PasswordSignInAsync(userName, password, remember, false);
            return result.Succeeded;
        }

        public async Task SignOutAsync()
        {
            var signIn = (SignInManager<AccountUser>)services.GetService(typeof(SignInManager<AccountUser>));
            await signIn.SignOutAsync();
        }
    }
}

namespace Elvavex.Web.Helpers
{
    public static class AuthHelper
    {
        public const string WebAdminRole = "WebAdmin";
        public const string SystemAdminRole = "SystemAdmin";
        public const string AdminRoles = WebAdminRole + "," + SystemAdminRole;

        public static bool IsSysAdmin(AuthenticationStateProvider provider) => isInRole(provider, SystemAdminRole);

        public static bool IsAdmin(AuthenticationStateProvider provider) => isInRole(provider, WebAdminRole) || isInRole(provider, SystemAdminRole);

        public static bool IsSysAdmin(ClaimsPrincipal user) => user?.IsInRole(SystemAdminRole) == true;

        private static bool isInRole(AuthenticationStateProvider provider, string role)
        {
            if (provider == null) return false;
            try
            {
                var user = Elvavex.Helpers.AsyncHelper.AsyncResult(provider.GetAuthenticationStateAsync()).User;
                return user.Identity?.IsAuthenticated == true && user.IsInRole(role);
            }
            catch (InvalidOperationException) { return false; }
        }
    }
}

namespace Elvavex.Web
{
    /// <summary>Admin pages: role WebAdmin or SystemAdmin.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class AdminAuthorizeAttribute : AuthorizeAttribute
    {
        public AdminAuthorizeAttribute() => Roles = Helpers.AuthHelper.AdminRoles;
    }

    /// <summary>System admin pages: role SystemAdmin.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class SysAdminAuthorizeAttribute : AuthorizeAttribute
    {
        public SysAdminAuthorizeAttribute() => Roles = Helpers.AuthHelper.SystemAdminRole;
    }
}
