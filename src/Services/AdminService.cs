/*
 * Holds admin layout state for Blazor components. Assigning LayoutButtons stores the fragment
 * factory and then invokes LayoutChangeRequest, while RenderIcon builds a fragment that renders a
 * Blazorise Icon.
 */
using Blazorise;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Elvavex.BlazorAdmin.Services
{
    public class AdminService : IAdminService
    {
        private Func<RenderFragment>? layoutButtons;
        public Func<RenderFragment>? LayoutButtons
        {
            get => layoutButtons;
            set
            {
                layoutButtons = value;
                LayoutChangeRequest?.Invoke();
            }
        }

        public Func<Task>? LayoutChangeRequest { get; set; }

        public RenderFragment RenderIcon(object iconName)
        {
            // An int is cast to the IconName enum so that Icon.Name gets an enum value. Strings
            // and any other objects pass through unchanged.
            if (iconName is int) iconName = (IconName)(int)iconName;

            void render(RenderTreeBuilder b)
            {
                b.OpenComponent<Icon>(0);
                b.AddAttribute(1, nameof(Icon.Name), iconName);
                b.CloseComponent();
            }

            return render;
        }
    }
}
