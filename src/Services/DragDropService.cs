using Elvavex.Helpers;

namespace Elvavex.BlazorAdmin.Services
{
    /// <summary>
    /// Holds one drag at a time. A new StartDrag replaces the previous data and key.
    /// </summary>
    public class DragDropService : IDragDropService
    {
        private object? data = null;
        public string? Key { get; private set; }

        public void StartDrag<T>(T data, string key)
        {
            this.Key = key;
            this.data = data;
        }

        /// <summary>
        /// The stored object is converted to T with ChangeType from Elvavex.Helpers.
        /// </summary>
        public T GetDragData<T>() => data.ChangeType<T, object>(null)!;

        public void StopDrag()
        {
            this.data = null;
            this.Key = null;
        }       
    }
}
