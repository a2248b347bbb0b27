/*
 * Drives the users page and its dialog through bUnit, then checks each outcome against the
 * identity store. Every test gets its own AdminTestContext, renders a DevModal next to the Users
 * page, and finds all dialog markup inside the modal rather than the page. Small helpers type into
 * dialog fields by their CSS class, click save and read the dialog text. Users made directly
 * through UserManager only show on the page after the grid is refreshed, and the results the UI
 * writes are read back through the same UserManager.
 */
using Bunit;
using Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Auth;
using Elvavex.BlazorAdmin.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The users page with its dialog, as the program joins them.</summary>
    public class UserTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one class instance per test, so each test gets fresh services, while the
        /// data folder is shared by the whole run.
        /// </summary>
        readonly AdminTestContext context = new();
        readonly IRenderedComponent<DevModal> modal;
        readonly IRenderedComponent<Users> page;
        readonly UserManager<AccountUser> users;

        public UserTests()
        {
            modal = context.Render<DevModal>();
            page = context.Render<Users>();
            users = context.Services.GetRequiredService<UserManager<AccountUser>>();
        }

        async Task<AccountUser> newUser(string name, string password, params string[] roles)
        {
            var user = new AccountUser { UserName = name, Email = name + "@example.com" };
            await users.CreateAsync(user, password);
            await users.AddToRolesAsync(user, roles);
            // The grid does not see users added behind its back, so it is refreshed on the
            // renderer's dispatcher to list the new row.
            await page.InvokeAsync(() => page.FindComponent<Elvavex.Web.Components.DevGrid<AccountUser>>().Instance.RefreshAsync());
            return user;
        }

        /// <summary>
        /// Each editable field wraps its input in an element with class editable-field-{name};
        /// Input fires the change the form binds to.
        /// </summary>
        void type(string field, string value) => modal.Find($".editable-field-{field} input").Input(value);

        void save() => modal.Find("#writechanges").Click();

        string dialogText() => modal.Find(".modal").TextContent;

        [Fact]
        public async Task ASystemAdminAddsEditsAndDeletesAUser()
        {
            // The first button of the admin layout buttons opens an empty new-user dialog.
            context.Render(context.Services.GetRequiredService<IAdminService>().LayoutButtons()).Find("button").Click();
            type("UserName", "karel"); type("FullName", "Karel Novák"); type("Email", "karel@example.com"); type("Password", "karel1");
            // The new role row is left as shown: its first role.
            modal.Find(".custom-edit-multi-lookup > button").Click();
            save();
            page.WaitForAssertion(() => Assert.Contains("Karel Novák", page.Markup));
            var karel = await users.FindByNameAsync("karel");
            // Only WebAdmin is expected, the role the added row shows first.
            Assert.Equal(["WebAdmin"], await users.GetRolesAsync(karel));
            Assert.True(await users.CheckPasswordAsync(karel, "karel1"));

            page.FindAll("a").Single(it => it.TextContent == "karel").Click();
            // An existing user's name is read-only in the edit dialog.
            Assert.True(modal.Find(".editable-field-UserName input").HasAttribute("readonly"));
            type("FullName", "Karel Dvořák");
            save();
            page.WaitForAssertion(() => Assert.Contains("Karel Dvořák", page.Markup));
            karel = await users.FindByNameAsync("karel");
            // The e-mail and password fields were not typed into, so both must keep their old
            // values.
            Assert.Equal("karel@example.com", karel.Email);
            Assert.True(await users.CheckPasswordAsync(karel, "karel1"));

            // The second button in the user's row asks for deletion; answering no must leave the
            // user in place.
            page.FindAll("tr").Single(it => it.TextContent.Contains("karel")).QuerySelectorAll("button")[1].Click();
            Assert.Contains("Opravdu chcete smazat uživatele karel?", dialogText());
            modal.Find("#no").Click();
            Assert.NotNull(await users.FindByNameAsync("karel"));
            page.FindAll("tr").Single(it => it.TextContent.Contains("karel")).QuerySelectorAll("button")[1].Click();
            modal.Find("#yes").Click();
            page.WaitForAssertion(() => Assert.DoesNotContain("karel", page.Markup));
            Assert.Null(await users.FindByNameAsync("karel"));
        }

        [Theory]
        [InlineData("WebAdmin", "SystemAdmin")]
        [InlineData("WebAdmin,SystemAdmin", "SystemAdmin")]
        [InlineData("SystemAdmin", "")]
        public async Task RolesAreSyncedByDifferenceAndATypedPasswordReplacesTheOld(string before, string after)
        {
            // A random name keeps each theory case's user apart in the shared data folder.
            var name = "r" + Guid.NewGuid().ToString("N")[..8];
            var user = await newUser(name, "first1", before.Split(','));
            page.FindAll("a").Single(it => it.TextContent == name).Click();
            // Each click removes the first remaining role row, one click per old role, so
            // "WebAdmin,SystemAdmin" takes two clicks.
            foreach (var _ in before.Split(',')) modal.Find(".custom-edit-multi-lookup .input-group button").Click();
            // For after = "" no role is added and the user ends with none.
            foreach (var role in after.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                modal.Find(".custom-edit-multi-lookup > button").Click();
                // The newest row is the last select, so the chosen role goes onto it.
                modal.FindAll(".custom-edit-multi-lookup select").Last().Change(role);
            }
            type("Password", "second2");
            save();
            // The dialog closes only when the save succeeds.
            page.WaitForAssertion(() => Assert.Empty(modal.FindAll(".modal")));
            user = await users.FindByNameAsync(name);
            // Both lists are sorted, so only the set of roles matters.
            Assert.Equal(after.Split(',', StringSplitOptions.RemoveEmptyEntries).Order(), (await users.GetRolesAsync(user)).Order());
            Assert.True(await users.CheckPasswordAsync(user, "second2"));
        }

        [Theory]
        [InlineData("taken", "new@example.com", "good12", "Zadané uživatelské jméno je již obsazeno.")]
        [InlineData("", "new@example.com", "good12", "Uživateské jméno musí být vyplněno")]
        [InlineData("newuser", "taken@example.com", "good12", "Zadaný e-mail je již obsazen.")]
        [InlineData("newuser", "new@", "good12", "Zadaný e-mail není platný.")]
        [InlineData("newuser", "new@example.com", "abc", "Heslo nesplňuje minimální požadavky.")]
        [InlineData("newuser", "new@example.com", "", "Heslo nesplňuje minimální požadavky.")]
        public async Task EachBadInputBlocksTheNewUser(string name, string email, string password, string error)
        {
            await newUser("taken", "taken1");
            context.Render(context.Services.GetRequiredService<IAdminService>().LayoutButtons()).Find("button").Click();
            type("UserName", name); type("Email", email); type("Password", password);
            save();
            Assert.Contains(error, dialogText());
            // The check goes by e-mail because one case leaves the name empty.
            Assert.Null(await users.FindByEmailAsync("new@example.com"));
        }

        public void Dispose() => context.Dispose();
    }
}
