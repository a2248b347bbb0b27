namespace Elvavex.BlazorAdmin.Services
{
    /// <summary>
    /// The drag in progress: its key and its data, shared by the drag sources and the drop targets.
    /// </summary>
    public interface IDragDropService
    {
        string? Key { get; }
        void StartDrag<T>(T data, string key);
        T GetDragData<T>();
        void StopDrag();
    }
}
