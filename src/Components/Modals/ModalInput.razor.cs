/*
 * Provides a modal input dialog that forwards key presses to the caller and can accept an uploaded
 * file. An upload stores the first chosen file under the virtual /tmp folder with a non-clashing
 * name, sets its FileInfo as the model value, then sends a synthetic Enter through OnKeyPress.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Blazorise;
using Core = Elvavex;
using Web = Elvavex.Web;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Modals;

public partial class ModalInput<T> : ModalTypedBase<T>
{
    [Parameter]
    public Web.ModalOptions Options { get; set; }

    [Parameter]
    public Action<KeyboardEventArgs> OnKeyPress { get; set; }
    private async Task fileChanged(FileChangedEventArgs e)
    {
        var fe = e.Files.FirstOrDefault();
        if(fe!=null) 
        {
            // Backslashes become slashes so GetFileName drops any client directory part; empty,
            // "." and ".." names are rejected.
            var name = System.IO.Path.GetFileName(fe.Name.Replace('\\', '/'));
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                return;
            var url = $"/tmp/{name}";
            var fi = new System.IO.FileInfo(Core.Environment.Current.MapVirtualPath(url));
            if (fi.Exists)
            {
                // Appends a counter before the extension until the path is free: if report.pdf
                // exists, report-1.pdf is tried, then report-2.pdf.
                int i = 0;
                var ext = fi.Extension;
                var fn = fi.Name.Substring(0, fi.Name.Length - ext.Length);
                while(fi.Exists) 
                {
                    url=$"/tmp/{fn}-{(++i)}{ext}";
                    fi = new System.IO.FileInfo(Core.Environment.Current.MapVirtualPath(url));
                }
            }

            using (var fs = fi.OpenWrite())
            {
                await fe.WriteToStreamAsync(fs);
                await fs.FlushAsync();
                fs.Close();
            }

            // The synthetic Enter lets the caller treat a finished upload like a confirmed entry.
            setModelValue(fi,true);
            if (OnKeyPress != null)
                OnKeyPress(new KeyboardEventArgs { Key = "Enter" });
        }
    }
    protected void keyPress(KeyboardEventArgs e)
    {
        if (OnKeyPress != null)
            OnKeyPress(e);
    }
    /// <summary>
    /// The edit type the caller set on the dialog's options; a plain input without options.
    /// </summary>
    private Web.ModalEditType getEditType()
        => Options?.EditType ?? Web.ModalEditType.Input;

    /// <summary>
    /// Only the Password edit type masks input; every other type renders as plain text.
    /// </summary>
    private TextRole getRole()
        => getEditType() switch
        {
            Web.ModalEditType.Password => TextRole.Password,
            _ => TextRole.Text
        };
}
