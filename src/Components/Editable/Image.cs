/*
 * Edits a content field that stores an image URL. OnParametersSetAsync reads the stored URL and
 * the control's ImageEditorOptions; rendering then shows a preview with download and remove
 * actions when a URL is present. An upload button opens a hidden FileEdit through JavaScript. The
 * chosen file goes through OnChanged to imageService, and the returned URL is written with
 * setValue. The shared isProgress flag hides the buttons and shows the progress bar, which
 * OnProgressed updates.
 */
using Blazorise;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Editable;

[EditableControl(ControlType = "Image")]
public class Image : EditableContentComponentBase
{
    /// <summary>
    /// Saves uploaded streams and returns the URL that becomes the field's value.
    /// </summary>
    [Inject] private ImageService imageService { get; set; } = null;
    /// <summary>
    /// Captured during rendering; startUpload needs its ElementId, so the upload button only works
    /// after the first render.
    /// </summary>
    protected FileEdit fileEdit;
    /// <summary>
    /// Hides the upload and remove controls and shows the progress bar. Both startUpload and
    /// OnChanged set it and clear it.
    /// </summary>
    protected bool isProgress = false;
    /// <summary>
    /// An empty value means there is no image, and the preview, download and remove blocks are
    /// skipped.
    /// </summary>
    protected string imageUrl = "";
    /// <summary>
    /// Whole-number percentage from 0 to 100, shown as the bar's value against Max 100.
    /// </summary>
    protected int progress = 0;
    
    /// <summary>
    /// Read only while imageUrl is non-empty; OnParametersSetAsync assigns it and falls back to
    /// default options.
    /// </summary>
    private ImageEditorOptions options;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "custom-edit-image");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "justify-content-md-center");
        if (!string.IsNullOrEmpty(imageUrl))
        {
            // For example, MaxWidth "300px" gives "max-width: 300px;", while an empty MaxWidth
            // gives "width: 90%;". An empty MaxHeight adds no height rule.
            string widthStyle = !string.IsNullOrEmpty(options.MaxWidth) ? "max-width: " + options.MaxWidth + ";" : "width: 90%;";
            string heightStyle = !string.IsNullOrEmpty(options.MaxHeight) ? "max-height: " + options.MaxHeight + ";" : "";
            __builder.OpenElement(4, "img");
            __builder.AddAttribute(5, "src", imageUrl);
            __builder.AddAttribute(6, "style", widthStyle + " " + heightStyle);
            __builder.AddAttribute(7, "class", "mb-3");
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n            <br>\r\n            ");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "image-path");
            __builder.AddContent(11, imageUrl);
            __builder.CloseElement();
        }
        __builder.OpenElement(12, "div");
        // The upload and remove controls stay in the tree while progress runs and are only hidden,
        // so the captured FileEdit reference survives.
        __builder.AddAttribute(13, "style", isProgress ? "display: none" : "");
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "file-edit");
        __builder.OpenElement(16, "div");
        // The file picker is never shown; startUpload opens it by element id through JavaScript.
        __builder.AddAttribute(17, "style", "display:none");
        __builder.OpenComponent<FileEdit>(18);
        __builder.AddComponentParameter(19, "Changed", EventCallback.Factory.Create<FileChangedEventArgs>(this, OnChanged));
        __builder.AddComponentParameter(20, "Progressed", EventCallback.Factory.Create<FileProgressedEventArgs>(this, OnProgressed));
        __builder.AddComponentParameter(21, "Filter", "image/*");
        __builder.AddComponentReferenceCapture(22, (value) => fileEdit = (FileEdit)value);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(23, "\r\n                ");
        __builder.OpenComponent<Button>(24);
        __builder.AddComponentParameter(25, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, startUpload));
        __builder.AddComponentParameter(26, "title", "Nahrát soubor");
        __builder.AddAttribute(27, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenComponent<Icon>(28);
            __builder2.AddComponentParameter(29, "Name", (IconName)108);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(30, "\r\n                <span class=\"cl\"></span>");
        __builder.CloseElement();
        if (!string.IsNullOrEmpty(imageUrl))
        {
            __builder.OpenElement(31, "a");
            __builder.AddAttribute(32, "class", "btn remove-image");
            __builder.AddAttribute(33, "href", imageUrl);
            // The download name is the last path segment of the URL, for example "/img/a.png"
            // gives "a.png".
            __builder.AddAttribute(34, "download", Path.GetFileName(imageUrl));
            __builder.AddAttribute(35, "title", "Stáhnout soubor");
            __builder.OpenComponent<Icon>(36);
            __builder.AddComponentParameter(37, "Name", (IconName)106);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n                ");
            __builder.OpenComponent<Button>(39);
            __builder.AddComponentParameter(40, "Class", "remove-image");
            __builder.AddComponentParameter(41, "title", "Odebrat soubor");
            __builder.AddComponentParameter(42, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, removeImage));
            __builder.AddAttribute(43, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Icon>(44);
                __builder2.AddComponentParameter(45, "Name", (IconName)81);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        if (isProgress)
        {
            __builder.AddMarkupContent(46, "<div>Nahrávám soubor...</div>\r\n            ");
            __builder.OpenComponent<Progress>(47);
            __builder.AddAttribute(48, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<ProgressBar>(49);
                __builder2.AddComponentParameter(50, "Max", 100);
                __builder2.AddComponentParameter(51, "Value", (int?)progress);
                __builder2.AddComponentParameter(52, "Class", "no-transitions");
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        // The preview always reflects the stored value as of the latest parameter set.
        imageUrl = getValue<string>();
        options = GetControlParam<ImageEditorOptions>()??new ImageEditorOptions();            
    }

    /// <summary>
    /// Each selected file is buffered fully in memory, saved, and its URL stored, one after
    /// another, so with several files the last one saved is the value. An exception shows a modal
    /// and skips the remaining files; the upload button comes back either way.
    /// </summary>
    async

    Task OnChanged(FileChangedEventArgs e)
    {
        try
        {
            foreach (var file in e.Files)
            {            
                // The whole file is copied into memory before SaveAsync sees it, so memory use
                // grows with file size.
                using (var stream = new MemoryStream())
                {
                    // Set and rendered before the copy starts, so the buttons are hidden while the
                    // file streams in.
                    isProgress = true;
                    StateHasChanged();
                    await file.WriteToStreamAsync(stream);                        
                    imageUrl = await imageService.SaveAsync(stream, file.Name, Target);
                    await setValue(imageUrl);
                    isProgress = false;
                    StateHasChanged();
                }
            }
        }
        catch (Exception ex)
        {
            // Only the exception is shown; a URL already saved for an earlier file in the same
            // selection stays stored.
            await this.modalService.ShowExceptionAsync(ex);
        }
        finally { isProgress = false; StateHasChanged(); }
    }

    async Task OnProgressed(FileProgressedEventArgs e)
    {
        // The cast truncates, so 45.9 percent becomes 45.
        progress = (int)e.Percentage;
        // InvokeAsync runs the re-render on the component's dispatcher, whichever thread raises
        // the progress event.
        await InvokeAsync(StateHasChanged);
    }

    async Task removeImage(Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
    {        
        // Only the Yes button clears the value, and it stores an empty string; the callback
        // returns true whatever button was pressed.
        await this.modalService.ShowConfirmAsync("Odebrání obrázku", "Opravdu chce odebrat obrázek?", async (b) => {
            if (b == ModalButtonType.Yes)
                await setValue("");
            return true;
        });                       
    }

    /// <summary>
    /// Hides the buttons, asks Blazorise's JavaScript to open the hidden FileEdit's picker, then
    /// shows the buttons again. The upload itself then proceeds through OnChanged, which sets
    /// isProgress again.
    /// </summary>
    async Task startUpload()        
    {        
        isProgress = true;
        await InvokeAsync(StateHasChanged);
        await jsRuntime.InvokeVoidAsync("window.blazorise.fileEdit.open", true, null, fileEdit.ElementId);
        isProgress = false;
        await InvokeAsync(StateHasChanged);
    }


}
