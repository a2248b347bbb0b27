// Stand-in for the system's web host: the short program that runs the admin.
using Elvavex;
using Elvavex.Authentication;
using Elvavex.BlazorAdmin;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
// Editable forms save each change at once when the setting Elvavex:AutoSave is true.
builder.Services.AddSingleton(new Elvavex.Web.Services.EditableServiceOptions { AutoSave = builder.Configuration.GetValue<bool>("Elvavex:AutoSave") });
builder.Services.AddElvavexCore(builder.Configuration);
builder.Services.AddBlazorAdmin();
builder.Services.AddKeyedScoped<Elvavex.Web.Services.IAdminPageService, SampleAdminPageService>("sample");
builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.Services.AddCascadingAuthenticationState();
builder.Services.ConfigureApplicationCookie(o => o.LoginPath = "/admin");

var app = builder.Build();

app.MapStaticAssets();
app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();

// Files of the data folder; the file manager writes lower-case addresses, MapVirtualPath finds any case.
var contentTypes = new FileExtensionContentTypeProvider();
IResult dataFile(string folder, string path)
{
    var file = Elvavex.Environment.Current.MapVirtualPath($"/{folder}/{path}");
    if (!File.Exists(file)) return Results.NotFound();
    return Results.File(file, contentTypes.TryGetContentType(file, out var type) ? type : "application/octet-stream");
}
app.MapGet("/media/{**path}", (string path) => dataFile("media", path));
app.MapGet("/tmp/{**path}", (string path) => dataFile("tmp", path));

// Sign-in and sign-out, posted by the admin's login dialog and user info.
app.MapPost("/post-login", async (HttpContext context, IElvavexAuthService auth) =>
{
    var form = await context.Request.ReadFormAsync();
    string redirect = form["redirect"].FirstOrDefault(it => !string.IsNullOrEmpty(it)) ?? context.Request.Query["redirect"].FirstOrDefault() ?? "/admin";
    string userName = form["username"], password = form["password"];
    if (!string.IsNullOrEmpty(userName) && await auth.SignInAsync(userName, password ?? ""))
        return Results.Redirect(redirect);
    return Results.Redirect(QueryHelpers.AddQueryString(redirect, "loginError", "1"));
});
async Task<IResult> logout(HttpContext context, IElvavexAuthService auth)
{
    await auth.SignOutAsync();
    string redirect = context.Request.HasFormContentType ? (await context.Request.ReadFormAsync())["redirect"].FirstOrDefault(it => !string.IsNullOrEmpty(it)) : null;
    return Results.Redirect(redirect ?? context.Request.Query["redirect"].FirstOrDefault() ?? "/admin");
}
app.MapPost("/logout", logout);
app.MapMethods("/auth/logout", new[] { "GET", "POST" }, logout);

app.MapRazorPages();
app.MapBlazorHub();
foreach (var pattern in new[] { "/admin/{**path}", "/sys/{**path}", "/adminapp/{**path}", "/systeminfo" })
    app.MapFallbackToAreaPage(pattern, "/Index", "Admin");

// The first system admin, from the settings, with both admin roles.
Elvavex.Environment.Init(app.Services);
using (var scope = app.Services.CreateScope())
{
    var users = scope.ServiceProvider.GetRequiredService<UserManager<AccountUser>>();
    string userName = app.Configuration["Admin:UserName"];
    if (!string.IsNullOrEmpty(userName) && await users.FindByNameAsync(userName) == null)
    {
        var admin = new AccountUser { UserName = userName, FullName = userName };
        var result = await users.CreateAsync(admin, app.Configuration["Admin:Password"]);
        if (!result.Succeeded) throw new InvalidOperationException(string.Join("; ", result.Errors.Select(it => it.Description)));
        await users.AddToRolesAsync(admin, new[] { AuthHelper.WebAdminRole, AuthHelper.SystemAdminRole });
    }
}

app.Run();

/// <summary>The host's entry point, visible to the tests that start it.</summary>
public partial class Program { }
