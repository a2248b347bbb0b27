/*
 * Defines how the user-admin form edits a UserModel. GetFields yields each field with its editor
 * and validators, and the list differs between creating and editing. GetOptions turns off autosave
 * and builds the delete prompt from the user name. The user-name and e-mail uniqueness checks go
 * through the Identity UserManager under one semaphore shared by every instance, so those lookups
 * run one at a time. The password is checked against each configured password validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Identity;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Components.Editable;
using System.Threading;

namespace Elvavex.BlazorAdmin.Models.Auth
{
    public class UserModelEditable : EditableBase<UserModel>
    {
        private UserManager<AccountUser> usermanager;
        public UserModelEditable(UserManager<AccountUser> usermanager)
        {
            this.usermanager = usermanager;
        }

        /// <summary>
        /// The field is static, so the gate spans all instances, and an initial and maximum count
        /// of 1 makes it an await-friendly mutual-exclusion lock.
        /// </summary>
        static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            // Only a new user gets an editable user name with a uniqueness check. For an existing
            // user it is read-only, and the e-mail check compares against it.
            if (context.ForCreate)
            {
                yield return this.Field(it => it.UserName)
                    .WithEditor(EditFieldType.String)
                    .WithTitle("Uživatelské jméno")
                    .WithNotNull("Uživateské jméno musí být vyplněno")
                    .WithValidation(uniqueValidation, "Zadané uživatelské jméno je již obsazeno.");

            }
            else
                yield return this.Field(it => it.UserName)
                    .WithTitle("Uživatelské jméno").WithEditor(EditFieldType.ReadOnly);

            yield return this.Field(it => it.FullName)
                .WithTitle("Celé jméno");


            yield return this.Field(it => it.Email)
                .WithTitle("E-mail")
                .WithEditor(EditFieldType.Email)
                .WithEmailValidation()
                .WithValidation(uniqueValidation, "Zadaný e-mail je již obsazen.");

            // An empty password passes when editing and fails when creating. A non-empty one must
            // pass the manager's password validators, each awaited synchronously, and All stops at
            // the first failure.
            yield return this.Field(it => it.Password)
                .WithTitle("Heslo")
                .WithEditor(EditFieldType.Password)
                .WithValidation((f, v, t) => string.IsNullOrEmpty((string)v) ? !context.ForCreate : this.usermanager.PasswordValidators.All(it => it.ValidateAsync(usermanager, null, (string)v).AsyncResult().Succeeded), "Heslo nesplňuje minimální požadavky.");

            yield return this.Field(it => it.Roles)
                .WithMultiLookupEditor(() =>
                {
                    var opts = new Elvavex.Web.Components.Editable.StringLookupOptions(new string[] { "WebAdmin", "SystemAdmin" });
                    // Turns the items selected in the lookup into the string array that Roles
                    // holds.
                    opts.MultiValueConverter = (e) => e.Cast<string>().ToArray();
                    return opts;
                });

        }

        private async Task<bool> uniqueValidation(EditableFieldInfo field, object value, object target)
        {
            // An empty value counts as unique here, and where a field must be filled in, a
            // separate validator checks that.
            if (string.IsNullOrEmpty((string)value)) return true;
            await semaphore.WaitAsync();
            try
            {
                AccountUser user = null;
                // Any other field name leaves user null, so its value counts as unique.
                switch (field.Name)
                {
                    case "UserName":
                        user = await this.usermanager.FindByNameAsync((string)value);
                        break;
                    case "Email":
                        // A malformed address fails here, before any lookup is made.
                        if (!EmailValidation.ValidateEmail((string)value)) return false;
                        user = await this.usermanager.FindByEmailAsync((string)value);
                        // The edited user's own address is not taken.
                        if (user != null && user.UserName == (target as UserModel)?.UserName) user = null;
                        break;
                }

                return user == null;
            }
            catch (Exception ex)
            {
                ex.ToString();
                throw;
            }finally
            {
                // The release sits in finally, so an exception from the manager cannot leave the
                // semaphore held and block every later check.
                semaphore.Release();
            }
        }

        public override EditableOptions GetOptions(EditableContext context)
        {
            return new EditableOptions()
            {
                AllowAutosave = false,
                OnGetDeleteConfirm = (u) => $"Opravdu chcete odebrat uživatele '{u.GetTarget<UserModel>().UserName}'?"
            };
        }


    }

}
