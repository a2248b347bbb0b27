/*
 * Produces render fragments for the admin file manager and the multi-file upload component. Each
 * fragment passes the caller's callback into the component it opens.
 */
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Services
{
    public class FileManagerService : IFileManagerService
    {
        public RenderFragment RenderManager(Func<string, Task>? onFileSelect)
        {
            void render(RenderTreeBuilder b)
            {
                b.OpenComponent<Components.Admin.FileManager>(1);
                // The selection callback is wired to the manager's OnFileDblclick parameter.
                b.AddAttribute(2, nameof(Components.Admin.FileManager.OnFileDblclick), onFileSelect!);                
                b.CloseComponent();
            }
            return render;
        }

        public RenderFragment RenderMultifileUpload(Func<MultifileInitArgs, Task> init)
        {
            void render(RenderTreeBuilder b)
            {
                b.OpenComponent<Components.Shared.MultiFileUploadImplementation>(1);
                // The parameter is set by name as a string, so it must match the component's
                // OnInit parameter exactly.
                b.AddAttribute(2, "OnInit", init);
                b.CloseComponent();
            }
            return render;
        }
    }
}
