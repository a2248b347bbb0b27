/*
 * Holds the header's left and right navigation item lists, which start out empty and are emptied
 * together by Clear.
 */
using System;
using System.Collections.Generic;
using Elvavex.SysAdmin.Models;

namespace Elvavex.BlazorAdmin.Models
{
    [Serializable]
    public class DevHeadNavItems
    {
        public List<NavItem> Items { get; set; } = new List<NavItem>();
        public List<NavItem> RightItems { get; set; } = new List<NavItem>();

        public void Clear()
        {
            Items.Clear();
            RightItems.Clear();
        }
    }

}
