/*
 * Models a filesystem directory as a tree node that reads its subdirectories and files from disk
 * only on first access, caches them, and drops both caches in Refresh so the next access rescans.
 */
namespace Elvavex.BlazorAdmin.Components.Admin
{  public class ManagedDir:IManaged
{
    public string Path{get;set;}
    public string Name{get;set;}
    
    //readonly
    public ManagedDir ParentDir{get;}
    List<ManagedDir>? dirs=null;

    public ManagedDir(ManagedDir? parent,DirectoryInfo it)
    {
        this.Path=it.FullName;
        Name=it.Name;
        ParentDir=parent;
    }  
    

    public List<ManagedDir> Dirs
    {
     get
     {
       lock(this)
       {
        if(dirs==null)
         dirs=new DirectoryInfo(Path).GetDirectories().Select(it=>new ManagedDir(this,it)).ToList();
        return dirs;
       }
     }
    }
    
    public bool HasDirs{
        get{return Dirs.Any();}
    }

    public List<ManagedFile> Files
    {
     get
     {
       lock(this)
       {
        if(files==null)
         files=new DirectoryInfo(Path).GetFiles().Select(it=>new ManagedFile(this,it)).ToList();   
        return files;
      }
     }
    }    
    public bool HasFiles{
        get{return Files.Any();}
    }
    
    List<ManagedFile>? files=null;
    public void Refresh()
    {
     lock(this)
     {
         // This only clears the caches, so lists already handed out keep their old entries.
         files=null;
         dirs=null;
     }
    }
    
}
}
