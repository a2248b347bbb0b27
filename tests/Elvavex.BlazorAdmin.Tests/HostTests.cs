/*
 * Exercises the admin over real HTTP against the host built by the shared HostFactory fixture.
 * Each test takes a browser client from the fixture and signs in through the shared form-post
 * helper. It then reads pages as strings and asserts on markup fragments. The cases cover
 * anonymous access, sign-in and sign-out, failed sign-in and return to an address that carries a
 * query. A last case checks how the layout differs between a system admin and a web admin, whom it
 * seeds through the UserManager.
 */
using System.Net;
using System.Text.RegularExpressions;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The admin as the host serves it, signed in and out.</summary>
    public class HostTests : IClassFixture<HostFactory>
    {
        readonly HostFactory host;

        public HostTests(HostFactory host) => this.host = host;

        /// <summary>
        /// Posts the login form with the redirect target in the query string and an empty redirect
        /// field. Callers read the raw redirect status and Location header, so they rely on the
        /// browser not following redirects.
        /// </summary>
        static async Task<HttpResponseMessage> signIn(HttpClient browser, string userName, string password)
            => await browser.PostAsync("/post-login?redirect=/admin", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["username"] = userName, ["password"] = password, ["redirect"] = ""
            }));

        /// <summary>
        /// HTML-decodes the page so that text with diacritics compares as plain characters even
        /// when the markup carries it as character entities.
        /// </summary>
        static async Task<string> getPage(HttpClient browser, string url)
            => WebUtility.HtmlDecode(await browser.GetStringAsync(url));

        [Fact]
        public async Task AStrangerGetsTheLoginAndAnUnknownRouteIsNotFound()
        {
            var browser = host.CreateBrowser();
            // GetStringAsync throws on a non-success status, so an anonymous request for the admin
            // root must answer with the login form itself rather than a redirect.
            var page = await browser.GetStringAsync("/admin");
            Assert.Contains("Přihlášení", page);
            Assert.Contains("name=\"username\"", page);
            Assert.Contains("Přihlásit", page);
            Assert.Contains("/_framework/blazor.server.js", page);
            Assert.Contains("components-reconnect-hide", page);

            Assert.Contains("Stránka nebyla nalezena.", await browser.GetStringAsync("/admin/no-such-page"));

            // A custom page route is still behind sign-in, so its own content must not leak to a
            // stranger.
            var custom = await getPage(browser, "/admin/page/sample");
            Assert.Contains("Přihlášení", custom);
            Assert.DoesNotContain("Ukázková stránka", custom);
        }

        [Fact]
        public async Task SignInShowsTheDashboardAndSignOutEndsIt()
        {
            var browser = host.CreateBrowser();
            var response = await signIn(browser, "admin", "admin123");
            // The form field is empty, so the target comes from the redirect query parameter.
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/admin", response.Headers.Location.OriginalString);

            var page = await browser.GetStringAsync("/admin");
            Assert.Contains("Vítáme Vás v administračním rozhraní", page);
            Assert.Contains("admin", page);
            Assert.Contains("/auth/logout", page);

            // After logout, the same client gets the login form again, which shows that the
            // sign-in no longer holds for it.
            await browser.PostAsync("/auth/logout", null);
            Assert.Contains("Přihlášení", await browser.GetStringAsync("/admin"));
        }

        /// <summary>
        /// A wrong password and an empty user name both count as a failed sign-in.
        /// </summary>
        [Theory]
        [InlineData("admin", "wrong")]
        [InlineData("", "admin123")]
        public async Task AFailedSignInComesBackWithTheError(string userName, string password)
        {
            var browser = host.CreateBrowser();
            var response = await signIn(browser, userName, password);
            // On failure, the redirect target gets loginError=1 added so that the page can show
            // the error.
            Assert.Equal("/admin?loginError=1", response.Headers.Location.OriginalString);
            Assert.Contains("Chyba přihlášení!", await getPage(browser, "/admin?loginError=1"));
        }

        [Fact]
        public async Task SigningInFromAnAddressWithAQueryComesBackToTheWholeAddress()
        {
            var browser = host.CreateBrowser();
            var address = "http://localhost/admin/popup-file-manager?field=img1&CKEditorFuncNum=7";
            // Reads the action of the loginForm element. That action must carry the whole original
            // address, query included, because the test posts straight to it.
            var action = Regex.Match(await getPage(browser, address), "id=\"loginForm\"[^>]*action=\"([^\"]*)\"").Groups[1].Value;
            async Task<string> post(string password) => (await browser.PostAsync(action, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["username"] = "admin", ["password"] = password, ["redirect"] = ""
            }))).Headers.Location.OriginalString;

            // The address already has a query, so the error flag is joined with an ampersand
            // rather than a question mark.
            Assert.Equal(address + "&loginError=1", await post("wrong"));
            Assert.Equal(address, await post("admin123"));
        }

        [Fact]
        public async Task TheLayoutShowsTheSidebarAndTheSystemMenuOnlyToASystemAdmin()
        {
            // Seeds an editor holding only the web admin role. The lookup keeps a second run
            // against the same user store from trying to create the user again.
            using (var scope = host.Services.CreateScope())
            {
                var users = scope.ServiceProvider.GetRequiredService<UserManager<AccountUser>>();
                if (await users.FindByNameAsync("editor") == null)
                {
                    var editor = new AccountUser { UserName = "editor" };
                    await users.CreateAsync(editor, "editor1");
                    await users.AddToRoleAsync(editor, AuthHelper.WebAdminRole);
                }
            }
            var sysAdmin = host.CreateBrowser();
            await signIn(sysAdmin, "admin", "admin123");
            var page = await sysAdmin.GetStringAsync("/admin");
            Assert.Contains("href=\"/admin/file-manager\"", page);
            Assert.Contains("Elvavex SysAdmin", page);
            // The popup file manager renders without the sidebar, even for a system admin.
            Assert.DoesNotContain("class=\"sidebar\"", await sysAdmin.GetStringAsync("/admin/popup-file-manager"));

            var webAdmin = host.CreateBrowser();
            await signIn(webAdmin, "editor", "editor1");
            page = await webAdmin.GetStringAsync("/admin");
            Assert.Contains("href=\"/admin/file-manager\"", page);
            Assert.DoesNotContain("Elvavex SysAdmin", page);
            // A web admin asking for the system user list gets the login form instead of the page.
            var usersPage = await webAdmin.GetStringAsync("/sys/auth/users");
            Assert.Contains("Přihlášení", usersPage);
            Assert.DoesNotContain("Uživatelé", usersPage);
        }
    }
}
