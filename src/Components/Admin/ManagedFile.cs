/*
 * Describes one file under a directory node and maps its dot-stripped extension to an icon class
 * name, which also decides whether the file counts as an image.
 */
namespace Elvavex.BlazorAdmin.Components.Admin
{  public class ManagedFile:IManaged
{
    public string Path{get;set;}
    public string Name{get;set;}
    public string Extension{get;set;}

    public ManagedDir ParentDir{get;set;}
    
    public bool Selected{get;set;}

    public ManagedFile(ManagedDir dir,FileInfo it)
    {
        this.Path=it.FullName;
        Name=it.Name;
        Extension=it.Extension.Trim('.');
        this.ParentDir =dir;
    }

    public string GetIcon()
    {
      // Lowercasing makes matching case-insensitive, so "Photo.PNG" gets the image icon.
      switch(Extension.ToLower())
      {
        case "jpg":
        case "jpeg":
        case "png":
        return "fa-file-image";
        
        case "pdf":
        return "fa-file-pdf";
        
        case "doc":
        case "docx":
        return "fa-file-word";
        
        case "xls":
        case "xlsx":
        return "fa-file-excel";
        
        case "zip":
        case "rar":
        return "fa-file-archive";
        
        default:
        return "fa-file";
      }
    }
    
    /// <summary>
    /// Any extension added to the image cases above counts as an image here too.
    /// </summary>
    public bool IsImage() => "fa-file-image"==GetIcon();
}
}
