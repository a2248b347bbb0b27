/*
 * Renders an integer field as one of four editors chosen by the control options: read-only text, a
 * dropdown, a radio group, or a list of checkboxes that treat the value as bit flags.
 * OnParametersSetAsync loads the options and the key-to-label items, and rendering reads both, so
 * it relies on that step having run. Dropdown and radio edits write the chosen key straight
 * through setValue, while each checkbox sets or clears only its own bits through setFlag.
 */
using Blazorise;
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Components.Editable;

[EditableControl(ControlType = "Enum")]
public class Enum : EditableContentComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "custom-edit-enum");
        {
            // Any select type without a case here throws during rendering instead of showing an
            // empty control.
            switch (options.EnumSelectType)
            {
                case EnumSelectType.Text:
                    __builder.OpenElement(2, "span");
                    // Shows the label whose key equals the current value; when no key matches,
                    // such as a combined flag value like 3, FirstOrDefault yields null and the
                    // span is empty.
                    __builder.AddContent(3, items.Where(it => it.Key == this.getValue<int>()).Select(it => it.Value).FirstOrDefault());
                    __builder.CloseElement();
                    break;
                case EnumSelectType.Designer:
                    __builder.OpenComponent<Blazorise.Select<int>>(4);
                    __builder.AddComponentParameter(5, "SelectedValue", this.getValue<int>());
                    __builder.AddComponentParameter(6, "SelectedValueChanged", EventCallback.Factory.Create<int>(this, async v =>
                    {
                        await setValue(v);
                    }));
                    __builder.AddAttribute(7, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        foreach (var item in items)
                        {
                            __builder2.OpenComponent<Blazorise.SelectItem<int>>(8);
                            __builder2.AddComponentParameter(9, "Value", item.Key);
                            __builder2.AddAttribute(10, "ChildContent", (RenderFragment)(__builder3 =>
                            {
                                __builder3.AddContent(11, item.Value);
                            }));
                            __builder2.CloseComponent();
                        }
                    }));
                    __builder.CloseComponent();
                    break;
                case EnumSelectType.RadioGroup:
                    __builder.OpenComponent<Blazorise.RadioGroup<int>>(12);
                    __builder.AddComponentParameter(13, "CheckedValue", this.getValue<int>());
                    __builder.AddComponentParameter(14, "CheckedValueChanged", EventCallback.Factory.Create<int>(this, async v =>
                    {
                        await setValue(v);
                    }));
                    __builder.AddAttribute(15, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        foreach (var item in items)
                        {
                            __builder2.OpenComponent<Blazorise.Radio<int>>(16);
                            __builder2.AddComponentParameter(17, "Value", item.Key);
                            __builder2.AddAttribute(18, "ChildContent", (RenderFragment)(__builder3 =>
                            {
                                __builder3.AddContent(19, item.Value);
                            }));
                            __builder2.CloseComponent();
                        }
                    }));
                    __builder.CloseComponent();
                    break;
                case EnumSelectType.CheckBoxList:
                    // One checkbox per item, all reading and writing bits of the same int, so item
                    // keys are expected to be distinct flag bits.
                    foreach (var item in items)
                    {
                        __builder.OpenComponent<Blazorise.Check<bool>>(20);
                        __builder.AddComponentParameter(21, "Checked", isChecked(item.Key));
                        __builder.AddComponentParameter(22, "CheckedChanged", EventCallback.Factory.Create<bool>(this, async v =>
                        {
                            // The foreach variable is captured fresh on each pass, so every
                            // checkbox callback toggles its own key.
                            await setFlag(v, item.Key);
                        }));
                        __builder.AddAttribute(23, "ChildContent", (RenderFragment)(__builder2 =>
                        {
                            __builder2.AddContent(24, item.Value);
                        }));
                        __builder.CloseComponent();
                    }
                    break;
                default:
                    throw new Exception($"Enum control type '{options.EnumSelectType}' for field '{base.Field.Name}' is not implemented.");
            }
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Set in OnParametersSetAsync and read by every render branch.
    /// </summary>
    protected IEnumOptions options { get; set; }
    /// <summary>
    /// Maps stored int values to display labels; never null or empty after OnParametersSetAsync
    /// succeeds.
    /// </summary>
    protected Dictionary<int, string> items { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        options = GetControlParam<IEnumOptions>();
        items = options.GetItems();
        // Rejects both a null and an empty item set, so every editor has at least one choice.
        if (items == null || !items.Any())
            throw new Exception("Invalid enum options. Items must be defined.");
    }

    /// <summary>
    /// True only when every bit of itemValue is set: value 5 with item 4 gives 5 &amp; 4 = 4,
    /// checked; with item 6 gives 5 &amp; 6 = 4, unchecked; item 0 always counts as checked.
    /// </summary>
    private bool isChecked(int itemValue)
    {
        int flags = this.getValue<int>();
        flags = flags & itemValue;
        return flags == itemValue;
    }

    /// <summary>
    /// Re-reads the current value so other flags are kept: from 5, checking 2 gives 5 | 2 = 7,
    /// unchecking 4 gives 5 &amp; ~4 = 1.
    /// </summary>
    private async Task setFlag(bool selected, int itemValue)
    {
        int flags = this.getValue<int>();
        if (selected)
            flags = flags | itemValue;
        else
            flags = flags & ~itemValue;

        await setValue(flags);
    }
}
