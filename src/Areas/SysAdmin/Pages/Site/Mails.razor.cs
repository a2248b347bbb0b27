/*
 * Admin page that fetches a rendered preview of a mail configuration from the message service,
 * keeps it Base64-encoded and shows any failure in a modal.
 */
using Elvavex.BlazorAdmin.Components.Admin;
using Elvavex.Web;
using Elvavex.Web.Config;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;

namespace Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Site
{
    [SysAdminAuthorizeAttribute]
    [Route("/sys/site/mails")]
    public partial class Mails : ComponentBase
    {
        [Inject]
        MessageService messageService { get; set; } = null!;

        [Inject]
        IModalService modalService { get; set; } = null!;

        /// <summary>
        /// Base64 of the UTF-8 bytes of the last previewed HTML; null until a preview succeeds.
        /// </summary>
        string? preview;

        private async Task previewMail(MailConfig item)
        {
            try
            {
                string html = await messageService.PreviewMessageAsync(item);
                // Encoding to UTF-8 first keeps non-ASCII text intact, e.g. "é" becomes two bytes
                // before Base64.
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(html);
                preview = System.Convert.ToBase64String(plainTextBytes);
                // StateHasChanged must run on the component's dispatcher, which InvokeAsync
                // provides.
                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
            catch (Exception ex)
            {
                // A failed preview leaves the earlier preview value in place.
                await modalService.ShowExceptionAsync(ex);
            }
        }
    }
}
