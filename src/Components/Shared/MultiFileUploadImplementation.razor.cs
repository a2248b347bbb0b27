using Blazorise;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Elvavex.BlazorAdmin.Components.Shared
{
    /// <summary>
    /// Hidden file picker that a parent opens through the Open delegate handed out in the init
    /// arguments; every selected file is passed to the Uploaded callback in turn.
    /// </summary>
    public class MultiFileUploadImplementation : ComponentBase
    {
        /// <summary>
        /// Služba pro kontrolu a zobrazení oken
        /// </summary>
        [Inject]
        private IModalService modalService { get; set; } = default!;

        /// <summary>
        /// Inicializace uploadu
        /// </summary>
        [Parameter]
        public Func<MultifileInitArgs, Task>? OnInit { get; set; }

        [Inject]
        private IJSRuntime jsRuntime { get; set; } = default!;

        /// <summary>
        /// Nahrání souborů
        /// </summary>
        [Parameter]
        public Func<IFileUploadInfo, Task>? OnUploaded { get; set; }

        /// <summary>
        /// One argument object is shared with the parent for the component's lifetime; the parent
        /// may set AllowedExtensions on it during OnInit.
        /// </summary>
        private MultifileInitArgs args = new MultifileInitArgs();

        private IProgressControl progress = default!;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Exposes Open before OnInit runs, so the parent can keep the delegate and trigger the
            // picker later.
            args.Open = Open;
            args.Uploaded = OnUploaded;

            // OnInit is optional; without it the picker can only be opened by a direct call to
            // Open.
            if (OnInit != null) await OnInit(args);
        }

        protected FileEdit fileEdit = default!;

        /// <summary>
        /// Needs the FileEdit reference captured during rendering, so it only works after the first
        /// render.
        /// </summary>
        public async Task Open()
        {
            await jsRuntime.InvokeVoidAsync("window.blazorise.fileEdit.open", null, fileEdit.ElementId);
        }

        private async Task onUploadChanged(FileChangedEventArgs e)
        {
            // Returns early only when Files is non-null and empty; no dialog is shown then.
            if (e.Files?.Any() == false) return;

            try
            {
                progress = await modalService.ShowProgressAsync("Upload souborů");
                // The main progress count equals the number of files, so each file adds one step,
                // e.g. 4 files give 25 % per file.
                await progress.Init(e.Files!.Length, 100);

                foreach (var file in e.Files)
                {
                    await progress.LogMessage("Zpracovávám soubor " + file.Name, MessageLevel.INFO);
                    await progress.IncrementMain(1);
                    // Files are handed over one at a time and awaited, so they are processed in
                    // selection order and never in parallel.
                    await args.Uploaded!.Invoke(new FileInfoBridge(file));
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the loop; files after the failing one are not processed.
                await modalService.ShowExceptionAsync(ex, "Nebylo možné nahrát soubor (" + ex.Message + ")", true);
            }
            finally
            {
                // Runs on success and on failure, so the progress dialog is always finished and
                // closed.
                await progress.Finish();
                await modalService.CloseAsync(ModalButtonType.OK);
            }
        }

        private Task onUploadWritten(FileWrittenEventArgs e)
        {
            return Task.CompletedTask;
        }

        private async Task onUploadProgressed(FileProgressedEventArgs e)
        {
            // The fraction is truncated, not rounded, e.g. 42.7 becomes 42.
            int percentage = (int)e.Percentage;
            await progress.SetProgress(null, percentage);
        }

        /// <summary>
        /// Vykreslení skrytého prvku pro výběr souborů
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both the CSS class and the inline style hide the picker; it is used only through
            // Open.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-none");
            builder.AddAttribute(2, "style", "display:none");
            builder.OpenComponent<FileEdit>(3);
            builder.AddComponentParameter(4, "Changed", EventCallback.Factory.Create<FileChangedEventArgs>(this, onUploadChanged));
            builder.AddComponentParameter(5, "Progressed", EventCallback.Factory.Create<FileProgressedEventArgs>(this, onUploadProgressed));
            builder.AddComponentParameter(6, "Written", EventCallback.Factory.Create<FileWrittenEventArgs>(this, onUploadWritten));
            builder.AddComponentParameter(7, "Multiple", true);
            // AutoReset clears the selection, so picking the same file again still raises Changed.
            builder.AddComponentParameter(8, "AutoReset", true);
            // Without allowed extensions the filter is null and any file may be chosen.
            string? filter = args.AllowedExtensions == null ? null : CollectionHelpers.Join(args.AllowedExtensions, ", ", true);
            builder.AddComponentParameter(9, "Filter", filter);
            // The captured reference supplies the element id that Open passes to the script call.
            builder.AddComponentReferenceCapture(10, value => fileEdit = (FileEdit)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Propojení informací o uploadu
        /// </summary>
        public class FileInfoBridge : IFileUploadInfo
        {
            private IFileEntry fileEntry;


            /// <summary>
            /// Konstruktor
            /// </summary>
            public FileInfoBridge(IFileEntry fileEntry)
            {
                this.fileEntry = fileEntry;
            }

            /// <summary>
            /// Datum poslední změny
            /// </summary>
            public DateTime LastModified => fileEntry.LastModified;

            /// <summary>
            /// Gets the filename.
            /// </summary>
            /// <remarks>
            /// Does not include the path, just the filename.
            /// </remarks>
            public string Name => fileEntry.Name;

            /// <summary>
            /// Gets the size in bytes.
            /// </summary>
            public long Size => fileEntry.Size;

            /// <summary>
            /// Gets the content type of the file.
            /// </summary>
            public string Type => fileEntry.Type;

            /// <summary>
            /// Writes the <see cref="Name"/> to the provided <see cref="Stream"/>.
            /// </summary>
            public Task WriteToStreamAsync(Stream stream) => fileEntry.WriteToStreamAsync(stream);


            /// <summary>
            /// Reads the cpntent of the file.
            /// </summary>
            /// <param name="maxUploadSize">The maximum size of a file that is allowed to be read.</param>
            /// <returns>Returns data stream for read data.</returns>
            public Stream OpenReadStream(long maxUploadSize = 5000000L) => fileEntry.OpenReadStream(maxUploadSize);
        }
    }
}
