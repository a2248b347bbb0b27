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

// The report previews the reports page links to: the report's HTML page, and a PDF of its title and table text.
IResult report(Elvavex.Web.Services.ReportService reports, string site, string uuid, Func<ReportConfig, IResult> show)
{
    var config = reports.Get(uuid, site);
    if (config == null) return Results.Text($"Report '{uuid}' of site '{site}' does not exist.", statusCode: 404);
    try { return show(config); }
    catch (Exception ex) when (ex is IOException or InvalidOperationException) { return Results.Text(ex.Message, statusCode: 404); }
}
app.MapGet("/sysadmin/report/preview/{site}/{uuid}", (Elvavex.Web.Services.ReportService reports, string site, string uuid) => report(reports, site, uuid, config =>
    Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{System.Net.WebUtility.HtmlEncode(config.Title ?? config.UUID)}</title></head><body>"
        + reports.GetAsHtml(config, null, true).Result + "</body></html>", "text/html; charset=utf-8")))
    .RequireAuthorization(new Elvavex.Web.SysAdminAuthorizeAttribute());
app.MapGet("/sysadmin/report/previewpdf/{site}/{uuid}", (Elvavex.Web.Services.ReportService reports, string site, string uuid) => report(reports, site, uuid, config =>
{
    var (columns, rows) = reports.ReadData(config);
    // The built-in PDF fonts write no accented letters: the text loses its accents.
    string text(string s) => new string((s ?? "").Normalize(System.Text.NormalizationForm.FormD).Where(c => c < 256 && char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark).ToArray());
    var pdf = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
    var font = pdf.AddStandard14Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font.Helvetica);
    var bold = pdf.AddStandard14Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font.HelveticaBold);
    UglyToad.PdfPig.Writer.PdfPageBuilder page = null;
    double y = 0, width = 545.0 / Math.Max(1, columns.Count);
    void line(IEnumerable<string> cells, UglyToad.PdfPig.Writer.PdfDocumentBuilder.AddedFont f)
    {
        if (page == null || y < 40) (page, y) = (pdf.AddPage(UglyToad.PdfPig.Content.PageSize.A4), 800);
        int i = 0;
        foreach (var cell in cells) page.AddText(text(cell), 10, new UglyToad.PdfPig.Core.PdfPoint(25 + width * i++, y), f);
        y -= 16;
    }
    line([config.Title ?? config.UUID], bold);
    line(columns, bold);
    foreach (var row in rows) line(columns.Select(c => row.GetValueOrDefault(c)), font);
    return Results.File(pdf.Build(), "application/pdf");
}))
    .RequireAuthorization(new Elvavex.Web.SysAdminAuthorizeAttribute());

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
