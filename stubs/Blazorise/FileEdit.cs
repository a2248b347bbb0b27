// Stand-in for Blazorise: FileEdit, handing the upload to ASP.NET's InputFile, with its file entry and event argument types.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public interface IFileEntry
{
    string Name { get; }
    long Size { get; }
    string Type { get; }
    DateTime LastModified { get; }
    /// <summary>Copies the file into <paramref name="stream"/>, raising the FileEdit's Progressed and Written.</summary>
    Task WriteToStreamAsync(Stream stream);
    /// <summary>
    /// Blazorise's OpenReadStream and WriteToStreamAsync also take a CancellationToken; this stub's
    /// do not.
    /// </summary>
    Stream OpenReadStream(long maxAllowedSize = 512000);
}

public class FileChangedEventArgs : EventArgs
{
    public FileChangedEventArgs(IFileEntry[] files) => Files = files;
    public IFileEntry[] Files { get; }
}

public class FileProgressedEventArgs : EventArgs
{
    public FileProgressedEventArgs(IFileEntry file, double progress) { File = file; Progress = progress; }
    public IFileEntry File { get; }
    /// <summary>0 to 1.</summary>
    public double Progress { get; }
    /// <summary>0 to 100.</summary>
    public double Percentage => Progress * 100;
}

public class FileWrittenEventArgs : EventArgs
{
    public FileWrittenEventArgs(IFileEntry file, long written) { File = file; Written = written; }
    public IFileEntry File { get; }
    public long Written { get; }
}

public class FileEdit : BaseComponent
{
    [Parameter] public EventCallback<FileChangedEventArgs> Changed { get; set; }
    [Parameter] public EventCallback<FileProgressedEventArgs> Progressed { get; set; }
    /// <summary>
    /// No Started or Ended events are raised, unlike Blazorise's FileEdit, which also raises those
    /// around each file's write.
    /// </summary>
    [Parameter] public EventCallback<FileWrittenEventArgs> Written { get; set; }
    [Parameter] public bool Multiple { get; set; }
    /// <summary>Clears the chosen files once Changed has been handled, so the same file can be chosen again.</summary>
    [Parameter] public bool AutoReset { get; set; } = true;
    /// <summary>The accept filter, e.g. "image/*" or ".jpg, .png".</summary>
    [Parameter] public string Filter { get; set; }
    /// <summary>The id of the file input; blazorise.fileEdit.open(..., ElementId) opens its picker.</summary>
    [Parameter] public string ElementId { get; set; } = NewId();
    [Parameter] public bool Disabled { get; set; }

    private int inputKey;

    private async Task onChange(InputFileChangeEventArgs e)
    {
        var files = (Multiple ? e.GetMultipleFiles(int.MaxValue) : new[] { e.File })
            .Select(f => (IFileEntry)new FileEntry(this, f)).ToArray();
        try
        {
            await Changed.InvokeAsync(new FileChangedEventArgs(files));
        }
        finally
        {
            if (AutoReset)
            {
                inputKey++;
                StateHasChanged();
            }
        }
    }

    internal Task OnProgressedAsync(IFileEntry file, double progress) => Progressed.InvokeAsync(new FileProgressedEventArgs(file, progress));
    internal Task OnWrittenAsync(IFileEntry file, long written) => Written.InvokeAsync(new FileWrittenEventArgs(file, written));

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, "custom-file");
        b.OpenComponent<InputFile>(4);
        b.SetKey(inputKey);
        b.AddComponentParameter(5, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, onChange));
        b.AddComponentParameter(6, "AdditionalAttributes", new Dictionary<string, object>
        {
            ["id"] = ElementId,
            ["class"] = "custom-file-input",
            ["multiple"] = Multiple,
            ["accept"] = string.IsNullOrEmpty(Filter) ? null : Filter,
            ["disabled"] = Disabled,
        });
        b.CloseComponent();
        b.OpenElement(7, "label");
        b.AddAttribute(8, "class", "custom-file-label");
        b.AddAttribute(9, "for", ElementId);
        if (ChildContent != null) b.AddContent(10, ChildContent);
        else b.AddContent(11, Multiple ? "Choose files" : "Choose file");
        b.CloseElement();
        b.CloseElement();
    }

    private sealed class FileEntry : IFileEntry
    {
        private readonly FileEdit owner;
        private readonly IBrowserFile file;

        public FileEntry(FileEdit owner, IBrowserFile file) { this.owner = owner; this.file = file; }

        public string Name => file.Name;
        public long Size => file.Size;
        public string Type => file.ContentType;
        public DateTime LastModified => file.LastModified.LocalDateTime;

        public Stream OpenReadStream(long maxAllowedSize = 512000) => file.OpenReadStream(maxAllowedSize);

        public async Task WriteToStreamAsync(Stream stream)
        {
            await using var source = file.OpenReadStream(long.MaxValue);
            var buffer = new byte[64 * 1024];
            long written = 0;
            int lastPercent = -1;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await stream.WriteAsync(buffer.AsMemory(0, read));
                written += read;
                var progress = Size > 0 ? (double)written / Size : 1;
                var percent = (int)(progress * 100);
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    await owner.OnProgressedAsync(this, progress);
                }
            }
            if (lastPercent < 100) await owner.OnProgressedAsync(this, 1);
            await owner.OnWrittenAsync(this, written);
        }
    }
}
