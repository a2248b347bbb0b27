namespace Elvavex.BlazorAdmin.Components.Admin
{
    /// <summary>
    /// A folder or a file shown in the file manager.
    /// </summary>
    public interface IManaged
    {
        string Path { get; set; }
        string Name { get; set; }
        ManagedDir ParentDir { get; }
    }
}
