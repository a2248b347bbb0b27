/*
 * Shows the Identity user accounts in a grid and lets an administrator create, edit and delete
 * them through modal dialogs. The grid asks getUsers for rows, and its column templates send
 * clicks to editUser or deleteUser, while the add button, which is handed to the layout during
 * initialization, calls createNew. Each dialog callback writes through UserManager, and create and
 * edit then share setPasswordAndRoles to apply role and password changes. Every change ends by
 * reloading the grid through the captured grid reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazorise;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.BlazorAdmin.Models.Auth;
using Microsoft.AspNetCore.Identity;
using Elvavex.Helpers;

namespace Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Auth
{
    [Route("/sys/auth/users")]
    [SysAdminAuthorize]
    public class Users : ComponentBase
    {
        /// <summary>
        /// Used for the confirm, edit-form and error-message dialogs.
        /// </summary>
        [Inject]
        private IModalService modalService { get; set; } = null!;
        /// <summary>
        /// Receives this page's toolbar fragment in OnInitializedAsync.
        /// </summary>
        [Inject]
        private IAdminService layoutService { get; set; } = null!;

        [Inject]
        private UserManager<AccountUser> userManager { get; set; } = null!;

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree once the grid renders; dialog
        /// callbacks use it to reload rows.
        /// </summary>
        private DevGrid<AccountUser> grid = null!;

        /// <summary>
        /// Starts from the UserManager Users query and orders it by the grid's sort property when
        /// one is set, otherwise in store order. It then loads the result with ToList, so every
        /// call reads the whole user set with no paging or filtering. Task.FromResult only wraps
        /// this synchronous result for the grid's async callback.
        /// </summary>
        protected async Task<IEnumerable<AccountUser>> getUsers(GetDataContext<AccountUser> dataCtx)
        {
            var users = userManager.Users;
            if (dataCtx.Sort != null)
                users = dataCtx.Direction ==
                        System.ComponentModel.ListSortDirection.Ascending
                    ? users.OrderBy(dataCtx.Sort.Property)
                    : users.OrderByDescending(dataCtx.Sort.Property);
            return await Task.FromResult(users.ToList());
        }

        protected Task deleteUser(AccountUser user)
        {
            // The callback gets the button pressed. Only Yes deletes, and every path returns true.
            return modalService.ShowConfirmAsync("Smazat uživatele",
                $"Opravdu chcete smazat uživatele {user.UserName}?", async i =>
                {
                    if (i == ModalButtonType.Yes)
                    {
                        var r = await userManager.DeleteAsync(user);
                        // Each error is formatted as code plus description, joined by semicolons;
                        // two errors would give "A x;B y".
                        if (!r.Succeeded)
                            await modalService.ShowMessageAsync(MessageLevel.Error,
                                $"Nebylo možné smazat uživatele: {r.Errors.Select(it => $"{it.Code} {it.Description}").Join(";")}");
                        // The reload also runs after a failed delete, so the grid shows what the
                        // store actually holds.
                        await grid.RefreshAsync();
                    }

                    return true;
                });
        }

        protected async Task editUser(AccountUser user)
        {
            // The roles read before the dialog opens are the baseline that setPasswordAndRoles
            // later diffs against.
            var roles = (await userManager.GetRolesAsync(user)).ToArray();
            var u = new UserModel(user,roles);
            await modalService.EditableAsync<UserModel>("Nový uživatel", null, 
                new(u, null, null),
                async (b, u) =>
            {
                if (b)
                {
                    // The account is read again by the UserName in the edited model, not taken
                    // from the clicked row object.
                    var user = await userManager.FindByNameAsync(u.UserName);
                    user.FullName = u.FullName;
                    user.Email = u.Email;
                    // Saving an edit always marks the email as confirmed, as creating a user does.
                    user.EmailConfirmed = true;
                    var r = await userManager.UpdateAsync(user);
                    if (!r.Succeeded)
                    {
                        await modalService.ShowMessageAsync(MessageLevel.Error, 
                            $"Nebylo možné upravit uživatele: {r.Errors.Select(it => $"{it.Code} {it.Description}").Join(";")}");
                    }
                    // Roles and password are applied after the profile update, compared with the
                    // roles read before the dialog opened.
                    await setPasswordAndRoles(u, user, roles);
                        await grid.RefreshAsync();
                }

                return true;
            });
        }
        /// <summary>
        /// Syncs roles as a set difference. It removes each previous role that the model lacks and
        /// adds each model role not previously held. For example, previous {Admin, Editor} and
        /// model {Editor, Viewer} remove Admin, add Viewer and leave Editor alone. An empty
        /// password leaves the password unchanged. It returns false only when the password step
        /// fails.
        /// </summary>
        private async Task<bool> setPasswordAndRoles(UserModel u, AccountUser user, string[] prevRoles )
        {
            foreach (var role in prevRoles)
            {      
                if(!u.Roles.Contains(role))
                    await userManager.RemoveFromRoleAsync(user, role);
            }

            // A null Roles list is treated as no roles to add.
            foreach (var role in u.Roles ?? [])
            {
                if(!prevRoles.Contains(role))
                    await userManager.AddToRoleAsync(user, role);
            }
            if(!string.IsNullOrEmpty(u.Password))
            {
                // AddPasswordAsync fails for a user who already has a password, so any existing
                // one is removed first, and put back below when the new one is refused.
                var oldPasswordHash = user.PasswordHash;
                if (await userManager.HasPasswordAsync(user))
                {
                    // When removal fails, the method returns before adding, so the old password
                    // stays in place.
                    var r = await userManager.RemovePasswordAsync(user);
                    if (!r.Succeeded)
                    {
                        await modalService.ShowMessageAsync(MessageLevel.Error,
                            $"Nebylo možné změnit heslo: {r.Errors.Select(it => $"{it.Code} {it.Description}").Join(";")}");
                        return false;
                    }
                }

                var r1 = await userManager.AddPasswordAsync(user,u.Password);
                if (!r1.Succeeded)
                {
                    user.PasswordHash = oldPasswordHash;
                    // UpdateAsync stores the restored hash, so a password refused by the
                    // validators leaves the previous one working.
                    await userManager.UpdateAsync(user);
                    await modalService.ShowMessageAsync(MessageLevel.Error,
                        $"Nebylo možné Nastavit heslo: {r1.Errors.Select(it => $"{it.Code} {it.Description}").Join(";")}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the form with an empty UserModel. The account is created first with no password.
        /// setPasswordAndRoles then adds every selected role and sets the password, so a refused
        /// password leaves the new user without one.
        /// </summary>
        protected async Task createNew()
        {
            await modalService.EditableAsync<UserModel>(
                "Nový uživatel", null,
                new(new UserModel(), null, true),
                async (b, u) =>
            {
                if (b)
                {
                    var user = new AccountUser
                    {
                        UserName = u.UserName,
                        Email = u.Email,
                        FullName = u.FullName,
                        EmailConfirmed = true
                    };
                    var r = await userManager.CreateAsync(user);
                    if (!r.Succeeded)
                        await modalService.ShowMessageAsync(MessageLevel.Error,
                            $"Nebylo možné přidat uživatele: {r.Errors.Select(it => $"{it.Code} {it.Description}").Join(";")}");
                    else
                    {
                        // Empty previous roles make the removal loop do nothing, so every selected
                        // role is added.
                        await setPasswordAndRoles(u, user, []);
                    }
                    // Reloads the grid whether or not creation succeeded.
                    await grid.RefreshAsync();
                }

                return true;
            });
        }


        protected override async Task OnInitializedAsync()
        {
            // The layout gets a method that builds the add-button fragment, so the button renders
            // in the layout rather than in this page's markup.
            layoutService.LayoutButtons = renderButtons;
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Sequence numbers are fixed per position so Blazor can diff renders, and they must
            // stay unique and unchanged for each spot in the tree.
            __builder.AddMarkupContent(0, "<h3>Uživatelé</h3>\r\n\r\n");
            __builder.OpenComponent<DevGrid<AccountUser>>(1);
            // The grid calls getUsers whenever it needs rows and builds its columns from
            // renderColumns.
            __builder.AddComponentParameter(2, "OnGetDataAsync", (Func<GetDataContext<AccountUser>, Task<IEnumerable<AccountUser>>>)getUsers);
            __builder.AddAttribute(3, "Columns", (RenderFragment)renderColumns);
            // The reference is set after the grid renders, so grid is null during the first
            // render.
            __builder.AddComponentReferenceCapture(40, value => grid = (DevGrid<AccountUser>)value);
            __builder.CloseComponent();
        }

        private void renderColumns(RenderTreeBuilder __builder2)
        {
            // Username column, bound by a property expression that the grid can also use for
            // sorting.
            __builder2.OpenComponent<DevGridColumn<AccountUser>>(4);
            __builder2.AddComponentParameter(5, "Property", (Expression<Func<AccountUser, object>>)(it => it.UserName));
            __builder2.AddComponentParameter(6, "Title", "Uživatelské jméno");
            __builder2.AddAttribute(7, "ColumnTemplate", (RenderFragment<ColumnTemplateModel<AccountUser>>)(context => (__builder3) =>
            {
                __builder3.OpenElement(8, "a");
                // The javascript:void(0) href keeps the click from navigating, so only the onclick
                // handler that opens the editor runs.
                __builder3.AddAttribute(9, "href", "javascript:void(0)");
                __builder3.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => editUser(context.Item)));
                __builder3.AddContent(11, context.Item.UserName);
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(12, "\r\n        ");
            __builder2.OpenComponent<DevGridColumn<AccountUser>>(13);
            __builder2.AddComponentParameter(14, "Property", (Expression<Func<AccountUser, object>>)(it => it.FullName));
            __builder2.AddComponentParameter(15, "Title", "Plná jméno");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(16, "\r\n        ");
            __builder2.OpenComponent<DevGridColumn<AccountUser>>(17);
            __builder2.AddComponentParameter(18, "Property", (Expression<Func<AccountUser, object>>)(it => it.Email));
            __builder2.AddComponentParameter(19, "Title", "E-mail");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(20, "\r\n        ");
            __builder2.OpenComponent<DevGridColumn<AccountUser>>(21);
            // Creation-time column, bound to the stored UTC value.
            __builder2.AddComponentParameter(22, "Property", (Expression<Func<AccountUser, object>>)(it => it.UtcCreationDate));
            __builder2.AddComponentParameter(23, "Title", "Vytvořen");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(24, "\r\n\r\n        ");
            // The column with no Property holds only the per-row edit and delete buttons.
            __builder2.OpenComponent<DevGridColumn<AccountUser>>(25);
            __builder2.AddAttribute(26, "ColumnTemplate", (RenderFragment<ColumnTemplateModel<AccountUser>>)(context => (__builder3) =>
            {
                __builder3.OpenComponent<Button>(27);
                __builder3.AddComponentParameter(28, "Size", Size.Small);
                // Opens the same editor as clicking the username link.
                __builder3.AddComponentParameter(29, "Clicked", EventCallback.Factory.Create(this, () => editUser(context.Item)));
                __builder3.AddAttribute(30, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<Icon>(31);
                    __builder4.AddComponentParameter(32, "Name", IconName.Edit);
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(33, "\r\n                ");
                __builder3.OpenComponent<Button>(34);
                __builder3.AddComponentParameter(35, "Size", Size.Small);
                __builder3.AddComponentParameter(36, "Clicked", EventCallback.Factory.Create(this, () => deleteUser(context.Item)));
                __builder3.AddAttribute(37, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<Icon>(38);
                    __builder4.AddComponentParameter(39, "Name", IconName.Delete);
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment that the layout renders. Its sequence numbers continue after the
        /// page's own, and its single dark button starts createNew.
        /// </summary>
        protected RenderFragment renderButtons()
            => (__builder2) =>
            {
                __builder2.OpenElement(41, "div");
                __builder2.OpenComponent<Button>(42);
                __builder2.AddComponentParameter(43, "Clicked", EventCallback.Factory.Create(this, createNew));
                __builder2.AddComponentParameter(44, "Color", Color.Dark);
                __builder2.AddAttribute(45, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<Icon>(46);
                    __builder3.AddComponentParameter(47, "Name", IconName.Add);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            };

    }
}
