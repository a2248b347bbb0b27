/*
 * Wraps a rich text editor with a fixed toolbar so that an editable content field can hold HTML.
 * Rendering captures the editor into richTextEditRef, and both the first-render hook and the
 * editor's ContentChanged callback run through htmlChange. The editorInitialized flag splits that
 * shared path: the first call that finds the editor pushes the stored value into it, and every
 * later call reads the editor's HTML back and saves it. The stored value is therefore loaded
 * before any edit is written back.
 */
using Blazorise.RichTextEdit;
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Editable;

[EditableControl(ControlType = "Html")]
public class HtmlEditor : EditableContentComponentBase
{
    /// <summary>
    /// Filled by the reference capture during rendering and null until the editor component exists;
    /// htmlChange does nothing while it is null.
    /// </summary>
    protected RichTextEdit richTextEditRef { get; set; }
    /// <summary>
    /// Stays false until the stored value has been pushed into the editor. Once it is true,
    /// htmlChange only saves and never reloads for this component instance.
    /// </summary>
    private bool editorInitialized = false;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "custom-edit-html");
        __builder.OpenComponent<RichTextEdit>(2);
        // Each content change in the editor calls htmlChange, which is the only route by which
        // typed edits reach setValue.
        __builder.AddComponentParameter(3, "ContentChanged", EventCallback.Factory.Create(this, htmlChange));
        // The editing area gets no markup of its own; its content is set only through SetHtmlAsync
        // in htmlChange.
        __builder.AddAttribute(4, "Editor", (RenderFragment)((__builder2) => { }));
        __builder.AddAttribute(5, "Toolbar", (RenderFragment)((__builder2) => {
            __builder2.OpenComponent<RichTextEditToolbarGroup>(6);
            __builder2.AddAttribute(7, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<RichTextEditToolbarButton>(8);
                __builder3.AddComponentParameter(9, "Action", (RichTextEditAction?)RichTextEditAction.Bold);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(10, "\r\n                ");
                __builder3.OpenComponent<RichTextEditToolbarButton>(11);
                __builder3.AddComponentParameter(12, "Action", (RichTextEditAction?)RichTextEditAction.Italic);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(13, "\r\n                ");
                __builder3.OpenComponent<RichTextEditToolbarSelect>(14);
                __builder3.AddComponentParameter(15, "Action", (RichTextEditAction?)RichTextEditAction.Size);
                __builder3.AddAttribute(16, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<RichTextEditToolbarSelectItem>(17);
                    __builder4.AddComponentParameter(18, "Value", "small");
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(19, "\r\n                    ");
                    // Unlike the small, large and huge entries around it, this item carries no
                    // Value and is the one marked Selected.
                    __builder4.OpenComponent<RichTextEditToolbarSelectItem>(20);
                    __builder4.AddComponentParameter(21, "Selected", true);
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(22, "\r\n                    ");
                    __builder4.OpenComponent<RichTextEditToolbarSelectItem>(23);
                    __builder4.AddComponentParameter(24, "Value", "large");
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(25, "\r\n                    ");
                    __builder4.OpenComponent<RichTextEditToolbarSelectItem>(26);
                    __builder4.AddComponentParameter(27, "Value", "huge");
                    // Of the four size entries, only the huge one supplies its own label text.
                    __builder4.AddAttribute(28, "ChildContent", (RenderFragment)((__builder5) => {
                        __builder5.AddContent(29, "Very Big");
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(30, "\r\n                ");
                __builder3.OpenComponent<RichTextEditToolbarButton>(31);
                __builder3.AddComponentParameter(32, "Action", (RichTextEditAction?)RichTextEditAction.List);
                __builder3.AddComponentParameter(33, "Value", "ordered");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(34, "\r\n                ");
                __builder3.OpenComponent<RichTextEditToolbarButton>(35);
                __builder3.AddComponentParameter(36, "Action", (RichTextEditAction?)RichTextEditAction.List);
                __builder3.AddComponentParameter(37, "Value", "bullet");
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        // The capture runs during the first render, so the reference is already set when
        // OnAfterRenderAsync(true) calls htmlChange.
        __builder.AddComponentReferenceCapture(38, (value) => richTextEditRef = (RichTextEdit)value);
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// The stored value is loaded into the editor once it has rendered, before anything is typed.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender) await htmlChange();
    }

    /// <summary>
    /// The first call only loads the stored value into the editor and writes nothing back. Every
    /// later change reads the editor's HTML and stores it through setValue, so edits are saved on
    /// each content change.
    /// </summary>
    protected async Task htmlChange()
    {
        // Calls that arrive before the editor exists are ignored. They neither load nor save, and
        // they leave the flag unchanged.
        if (richTextEditRef != null)
        {
            if(!editorInitialized)
            {
                // A null stored value is loaded as an empty string.
                await richTextEditRef.SetHtmlAsync(getValue<string>() ?? "");
                // Set only after the load has finished, so from the next call on, changes are read
                // back instead of reloaded.
                editorInitialized = true;
            }
            else
            {
                // Reads the whole document as HTML on each change, so setValue always receives the
                // full content and not just the part that changed.
                string html = await richTextEditRef.GetHtmlAsync();         
                await setValue(html);
            }
            
        }
    }
}
