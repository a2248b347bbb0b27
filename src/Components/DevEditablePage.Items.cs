using Elvavex.Persistency;

namespace Elvavex.BlazorAdmin.Components
{
    public partial class DevEditablePage<T>
    {
        /// <summary>
        /// A new item with the given UUID; "*" makes it the query for all items of the page's site.
        /// </summary>
        protected virtual T createDummy(string uuid)
        {
            var item = Activator.CreateInstance<T>();
            item.UUID = uuid;
            return preAction(item);
        }

        /// <summary>
        /// A site item that names no site yet is bound to the page's site before it is queried or
        /// stored.
        /// </summary>
        protected virtual T preAction(T item)
        {
            if (item is ISitePersistable sitePersistable && string.IsNullOrEmpty(sitePersistable.SiteName) && Site != null)
                sitePersistable.SiteName = Site.FullName;
            return item;
        }
    }
}
