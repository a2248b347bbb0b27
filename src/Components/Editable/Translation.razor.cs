/*
 * Renders an editable text value plus an optional panel for per-language translations of the same
 * property. The main text box reads and writes through the base class's getValue and setValue, and
 * a globe button toggles the panel. The panel walks the language list and matches each language to
 * a stored translation by language UUID. Matched languages get an editable box routed through
 * SetTranslation, and unmatched ones get a disabled box plus a button that seeds the translation
 * from DefaultValue via CopyDefaultText. Both lists are reloaded from TranslationService on every
 * parameter set, and both write paths persist through PersistableHelper.Save.
 */
using Blazorise;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Editable;
/// <summary>
/// Component for a content property whose translations are keyed by Content.UUID and PropertyName.
/// </summary>
[EditableControl(ControlType = "Translation")]
public class Translation : BlazoriseEditableContentComponentBase
{
    /// <summary>
    /// Whether the per-language panel is rendered; ShowEditor flips it, HideEditor clears it, and
    /// it also picks the globe button's color.
    /// </summary>
    private bool showEditor = false;
    [Inject]
    private TranslationService translationService { get; set; } = null;

    /// <summary>
    /// Both lists are replaced in OnParametersSetAsync, and translations also grows in place when
    /// CopyDefaultText adds an entry, so the new row renders before the next reload.
    /// </summary>
    private List<Language> languages = null;
    private List<LangTranslation> translations = null;

    #region Parameters
    [Parameter]
    public bool AllowTranslation { get; set; }
    [Parameter]
    public EventCallback<TranslationChangeEventArgs> OnTranslationChange { get; set; }
    #endregion

    /// <summary>
    /// Sequence numbers given to the builder are fixed literals so the renderer can match frames
    /// between renders, and renumbering or reusing them elsewhere disturbs that matching. Inside
    /// the language loop the same numbers repeat per row, and rows are matched by position.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        #region <div>
        __builder.OpenElement(0, "div");

        #region <Validation>
        __builder.OpenComponent<Validation>(1);
        // OnBlazoriseValidation from the base class validates only the main text, because the
        // translation boxes below are rendered outside this Validation component.
        __builder.AddComponentParameter(2, "Validator", new Action<ValidatorEventArgs>(OnBlazoriseValidation));
        __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(validationBuilder =>
        {
            #region <Addons>
            validationBuilder.OpenComponent<Addons>(4);
            validationBuilder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                #region <Addon>
                __builder2.OpenComponent<Addon>(6);
                __builder2.AddComponentParameter(7, "AddonType", AddonType.Body);
                __builder2.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    #region <TextEdit>
                    __builder3.OpenComponent<TextEdit>(9);
                    __builder3.AddComponentParameter(10, "Text", getValue<string>());
                    // Edits to the main text go straight to the base class's setValue and never
                    // touch the translation list.
                    __builder3.AddComponentParameter(11, "TextChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, async (v) => await setValue(v)));
                    __builder3.AddAttribute(12, "Feedback", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                    {
                        #region <ValidationError>
                        __builder4.OpenComponent<ValidationError>(13);
                        __builder4.AddComponentParameter(14, "Class", "order-last");
                        __builder4.CloseComponent();
                        #endregion
                    }));
                    __builder3.CloseComponent();
                    #endregion
                }));
                __builder2.CloseComponent();
                #endregion

                __builder2.AddMarkupContent(15, "\r\n            ");

                #region <Addon>
                __builder2.OpenComponent<Addon>(16);
                __builder2.AddComponentParameter(17, "AddonType", AddonType.End);
                __builder2.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    #region <Button>
                    __builder3.OpenComponent<Button>(19);
                    // AllowTranslation is set from Content.IsDummy in OnParametersSetAsync, so
                    // dummy content leaves this button disabled.
                    __builder3.AddComponentParameter(20, "Disabled", !AllowTranslation);
                    __builder3.AddComponentParameter(21, "Color", showEditor ? Color.Primary : Color.Secondary);
                    __builder3.AddComponentParameter(22, "Clicked", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ShowEditor));
                    __builder3.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                    {
                        #region <Tooltip>
                        __builder4.OpenComponent<Tooltip>(24);
                        __builder4.AddComponentParameter(25, "Text", "Překlady");
                        __builder4.AddComponentParameter(26, "Placement", Placement.Right);
                        __builder4.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                        {
                            __builder5.AddMarkupContent(28, "<i class=\"fas fa-globe\"></i>");
                        }));
                        __builder4.CloseComponent();
                        #endregion
                    }));
                    __builder3.CloseComponent();
                    #endregion
                }));
                __builder2.CloseComponent();
                #endregion
            }));
            validationBuilder.CloseComponent();
            #endregion
        }));
        __builder.CloseComponent();
        #endregion

        __builder.CloseElement();
        #endregion

        #region <div>
        if (showEditor)
        {
            __builder.OpenElement(29, "div");

            // One Addons row per language, in the order the service returned them.
            foreach (var lang in languages)
            {
                #region <Addons>
                __builder.OpenComponent<Addons>(30);
                __builder.AddComponentParameter(31, "Class", "mt-2");
                __builder.AddAttribute(32, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(addonsBuilder =>
                {
                    // Takes the first stored translation whose LanguageUUID equals this language's
                    // UUID, and null when none exists switches the row to its disabled,
                    // copy-button form.
                    var transl = translations.FirstOrDefault((it) => it.LanguageUUID == lang.UUID);
                    #region <Addon>
                    addonsBuilder.OpenComponent<Addon>(33);
                    addonsBuilder.AddComponentParameter(34, "AddonType", AddonType.Start);
                    addonsBuilder.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                    {
                        #region <AddonLabel>
                        __builder3.OpenComponent<AddonLabel>(36);
                        __builder3.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                        {
                            __builder4.AddContent(38, lang.Code);
                        }));
                        __builder3.CloseComponent();
                        #endregion
                    }));
                    addonsBuilder.CloseComponent();
                    #endregion

                    addonsBuilder.AddMarkupContent(39, "\r\n                ");

                    #region <Addon>
                    addonsBuilder.OpenComponent<Addon>(40);
                    addonsBuilder.AddComponentParameter(41, "AddonType", AddonType.Body);
                    addonsBuilder.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                    {
                        #region <TextEdit>
                        __builder3.OpenComponent<TextEdit>(43);
                        __builder3.AddComponentParameter(44, "Text", transl == null ? "" : transl.Value);
                        // SetTranslation receives the language, the translation found at render
                        // time and the raw change event, whose Value it casts to string.
                        __builder3.AddComponentParameter(45, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, async e => await SetTranslation(lang, transl, e)));
                        // A language without a stored translation can't be typed into until the
                        // copy button below creates one.
                        __builder3.AddComponentParameter(46, "Disabled", transl == null);
                        __builder3.CloseComponent();
                        #endregion
                    }));
                    addonsBuilder.CloseComponent();
                    #endregion

                    if (transl == null)
                    {
                        #region <Addon>
                        addonsBuilder.OpenComponent<Addon>(47);
                        addonsBuilder.AddComponentParameter(48, "AddonType", AddonType.End);
                        addonsBuilder.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                        {
                            __builder3.OpenComponent<Button>(50);
                            // Seeds the missing translation for this language UUID from the
                            // current DefaultValue.
                            __builder3.AddComponentParameter(51, "Clicked", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => CopyDefaultText(lang.UUID)));
                            __builder3.AddComponentParameter(52, "Color", Color.Secondary);
                            __builder3.AddAttribute(53, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                            {
                                __builder4.OpenComponent<Icon>(54);
                                __builder4.AddComponentParameter(55, "Name", IconName.ArrowRight);
                                __builder4.CloseComponent();
                            }));
                            __builder3.CloseComponent();
                        }));
                        addonsBuilder.CloseComponent();
                        #endregion
                    }
                }));
                __builder.CloseComponent();
                #endregion
            }
            __builder.CloseElement();
        }
        #endregion
    }

    /// <summary>
    /// Runs after every parameter set, so both lists are reread whenever the parent re-renders this
    /// component.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // Any AllowTranslation value passed by the parent is overwritten here, and only non-dummy
        // content enables the globe button.
        AllowTranslation = !Content.IsDummy;

        // Both queries pass the same "base" argument, and translations are filtered by this
        // content's UUID and property name.
        languages = translationService.GetAllLanguages("base");
        translations = translationService.GetTranslationsForProperty(Content.UUID, PropertyName, "base");
    }

    public void ShowEditor()
    {
        // Toggles, so the same button both opens and closes the panel.
        showEditor = !showEditor;
        StateHasChanged();
    }

    public void HideEditor()
    {
        showEditor = false;
        StateHasChanged();
    }

    /// <summary>
    /// Builds a translation for the given language from this component's content UUID, property
    /// name, object name and default value. It adds the translation to the in-memory list so the
    /// next render finds it and enables that row, then saves it. The cast through object compiles
    /// for any DefaultValue type but throws InvalidCastException at runtime unless the value is a
    /// string or null.
    /// </summary>
    public void CopyDefaultText(string langUUID)
    {
        var trans = new LangTranslation()
        {
            LanguageUUID = langUUID,
            ObjectUUID = Content.UUID,
            PropertyName = PropertyName,
            ObjectName = ObjectName,
            Value = (string)(object)DefaultValue
        };
        translations.Add(trans);

        PersistableHelper.Save(trans);

        StateHasChanged();
    }

    /// <summary>
    /// tran only serves as a guard for rows that had no translation. The object actually changed is
    /// looked up again by language UUID in the current translations list, so the entry edited is
    /// the one held now even if the list was reloaded since the render.
    /// </summary>
    public async Task SetTranslation(Language lang, LangTranslation tran, ChangeEventArgs ev)
    {
        if (tran == null)
            return;

        var translation = translations.FirstOrDefault((it) => it.LanguageUUID == lang.UUID);

        var eventArgs = new TranslationChangeEventArgs()
        {
            Sender = this,
            Value = (string)ev.Value,
            Translation = translation
        };

        // Subscribers may rewrite eventArgs.Value or set Cancel, and whatever Value holds after
        // the callback is what gets stored. For example, a handler that trims " ab " to "ab"
        // causes "ab" to be saved.
        await OnTranslationChange.InvokeAsync(eventArgs);

        // When cancelled, neither the translation object nor storage is changed.
        if (!eventArgs.Cancel)
        {
            translation.Value = eventArgs.Value;
            PersistableHelper.Save(translation);
            // InvokeAsync schedules the re-render on the renderer's dispatcher, since this code
            // resumes after awaiting the subscriber callback.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Adds the affected translation entry to the base value-change arguments so subscribers can
    /// see which language row is being edited.
    /// </summary>
    public class TranslationChangeEventArgs : ValueChangeEventArgs<string>
    {
        public LangTranslation Translation { get; set; }
    }
}
