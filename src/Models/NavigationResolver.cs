/*
 * Builds admin URLs under a shared root and writes each location change from the navigation
 * manager to the debug output. The constructor subscribes to that event and Dispose unsubscribes,
 * so an undisposed instance keeps receiving events.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Diagnostics;

namespace Elvavex.BlazorAdmin.Models
{
    public class NavigationResolver : IDisposable
    {
        public static string RootUrl = "/admin/";

        private NavigationManager manager;
        private DevHeadNavItems headNavItems;

        public NavigationResolver(NavigationManager manager, DevHeadNavItems headNavItems)
        {
            this.manager = manager;
            this.headNavItems = headNavItems;
            this.manager.LocationChanged += LocationChanged;
        }

        public string GetUrl(string url)
        {
            // Leading slashes are trimmed so the root's trailing slash is not doubled, for example
            // "/users" gives "/admin/users".
            return RootUrl + url.TrimStart('/');
        }

        public void Dispose()
        {
            manager.LocationChanged -= LocationChanged;
        }

        private void LocationChanged(object sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            var navigationType = e.IsNavigationIntercepted ? "HTML" : "code";
            Debug.WriteLine($"Notified of navigation via {navigationType} to {e.Location}");
        }
    }
}
