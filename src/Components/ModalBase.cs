/*
 * Hosts a stack of modal windows, toast messages and a single inline message for the admin UI.
 * ShowModal pushes any current window onto modals and makes the new one current, building a render
 * fragment for editable windows. closeModal restores the previous window once the window's Result
 * callback agrees. Each toast carries its own expiry timer, while the inline message uses one
 * shared five-second timer that restarts with every new message. Timer callbacks go through
 * InvokeAsync before calling StateHasChanged, so state changes happen on the renderer's context.
 */
using Blazorise;
using Blazorise.Components;
using Elvavex.BlazorAdmin.Models;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components;

public class ModalBase : ComponentBase, IDisposable, Elvavex.Web.IModalImplementation
{
    [Inject]
    Web.IModalService ModalService { get; set; } = null!;

    [Inject]
    Services.EditableService editableService { get; set; } = null!;

    /// <summary>
    /// Exposes the current window through the interface; it is null when no modal is open.
    /// </summary>
    public Web.IModalWindow CurrentWindow {  get => this.currentModal; }

    protected bool IsVisible { get; set; }

    /// <summary>
    /// Windows covered by the current one, last opened on top; closeModal takes the current
    /// replacement from here.
    /// </summary>
    protected List<ModalWindow> modals { get; set; } = new();

    protected ModalWindow? currentModal { get; set; }

    protected List<ToastMessage> toastMessages = new List<ToastMessage>();

    protected ModalMessageEventArgs? message = null;
    private System.Timers.Timer? messageCloseTimer = null;

    public ModalBase() : base()
    {
    }

    /// <summary>
    /// Passes this component to the modal service as its implementation on every parameter update,
    /// before the base applies the parameters.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await ModalService.Init(this);
        await base.SetParametersAsync(parameters);
    }

    /// <summary>
    /// Only Maximum maps to ExtraLarge; any other size, or no current modal, gives Default.
    /// </summary>
    protected ModalSize getModalSize()
    {
        switch (currentModal?.ModalOptions.Size)
        {
            case ModalDisplaySize.Maximum: return ModalSize.ExtraLarge;
            default: return ModalSize.Default;
        }
    }

    /// <summary>
    /// Builds a space-prefixed class list, e.g. a Maximum, editable window with WindowClass "wide"
    /// gives " size-maximum wide modal-dialog-editable"; it is empty when no modal is open.
    /// </summary>
    protected string getModalClass()
    {
        string cls = "";
        if (currentModal != null)
        {
            switch (currentModal.ModalOptions.Size)
            {
                case ModalDisplaySize.Maximum: cls += " size-maximum"; break;
            }
            cls += string.IsNullOrWhiteSpace(currentModal.ModalOptions.WindowClass) ? "" : " " + currentModal.ModalOptions.WindowClass;
            cls += (currentModal!.editable != null ? " modal-dialog-editable" : "");
        }
        return cls;
    }

    /// <summary>
    /// Takes the button as an int and compares it with the enum values; confirming buttons get
    /// primary styling, dismissing ones secondary, and any other value an empty class.
    /// </summary>
    protected string getButtonClass(int button)
    {
        switch (button)
        {
            case (int)ModalButtonType.Ok:
            case (int)ModalButtonType.Yes:
            case (int)ModalButtonType.Create:
                return "btn btn-primary";
            case (int)ModalButtonType.Cancel:
            case (int)ModalButtonType.No:
            case (int)ModalButtonType.Close:
                return "btn btn-secondary";
            default: return "";
        }
    }

    public async Task ShowMessage(MessageLevel level, string text, string? detailInfo, int timeout)
    {
        ToastMessage toast = new()
        {
            Level = level,
            Text = text,
            Detail = detailInfo,
            Timeout = timeout,
            Added = DateTime.Now,
        };

        // Each toast has its own timer whose callback removes it on the renderer's context, so
        // toasts expire independently of one another.
        toastMessages.Add(toast);
        toast.StartTimer(() =>
        {
            InvokeAsync(() =>
            {
                toastMessages.Remove(toast);
                StateHasChanged();
            });
        });

        await InvokeAsync(StateHasChanged);
    }

    public async Task ShowModal(IModalWindow modal)
    {
        // Only ModalWindow carries the editable render state used below, so any other
        // implementation is rejected.
        if (modal is not ModalWindow mw) throw new Exception("Modal type " + modal.ToString() + " must be Elvavex.BlazorAdmin.Models.ModalWindow");

        IsVisible = true;
        if (this.currentModal != null) modals.Add(this.currentModal);
        this.currentModal = mw;
        // The fragment is built only while editableRender is null, so showing the same window
        // again reuses it.
        if (mw.editable != null && mw.editableRender == null)
        {
            var target = mw.TargetModel;
            var opts = mw.editableOptions;
            // A custom OnEditableRender takes precedence; otherwise a DevEditableForm is closed
            // over the runtime type of the target model and wired to report messages to onMessage.
            mw.editableRender = opts.OnEditableRender?.Invoke(mw.context, opts) ?? (builder =>
            {
                Type tp = typeof(DevEditableForm<>).MakeGenericType(new[] { target.GetType() });
                builder.OpenComponent(0, tp);
                builder.AddAttribute(2, "EditableContext", mw.context);
                builder.AddAttribute(3, "IsCreate", mw.editableIsCreate);
                builder.AddAttribute(4, "AutoSave", editableService.Options.AutoSave && opts.AllowAutosave);
                builder.AddAttribute(5, "OnMessage", EventCallback.Factory.Create<ModalMessageEventArgs>(this, async (e) => await this.onMessage(e)));
                builder.CloseComponent();
            });
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task callAction(IEditableAction action, ModalWindow modal)
    {
        EditableActionEventArgs e = new EditableActionEventArgs()
        {
            ModalWindow = CurrentWindow,
            ModalOptions = modal.ModalOptions,
            Target = modal.TargetModel
        };
        await action.Action(e);
        // The action may replace the target, so it is written back; the modal closes only when the
        // action sets its result to Create.
        modal.TargetModel = e.Target;
        if (e.ModalResult == ModalButtonType.Create)
            await this.closeModal(modal, e.ModalResult);
    }

    protected async Task customAction(IEditableAction action, ModalWindow modal)
    {
        if (action == null) return;
        // With confirm text, the action runs only after a Yes, and the callback returns true
        // whatever the answer.
        if (!string.IsNullOrEmpty(action.Confirm))
        {
            await this.ModalService.ShowConfirmAsync(action.Title, action.Confirm, async (ModalButtonType b) =>
            {
                if (b == ModalButtonType.Yes) await this.callAction(action, modal);
                return true;
            });
        }
        else await this.callAction(action, modal);
    }

    protected async Task onMessage(ModalMessageEventArgs e)
    {
        // Renders once with no message, so the previous message is gone before the new one
        // appears.
        if (message != null)
        {
            message = null;
            await InvokeAsync(StateHasChanged);
        }

        message = e;
        await InvokeAsync(StateHasChanged);
        // The timer is created once and then reused; stopping and starting it restarts the
        // five-second countdown for each new message.
        if (messageCloseTimer != null) messageCloseTimer.Stop();
        if (messageCloseTimer == null)
        {
            messageCloseTimer = new System.Timers.Timer(5000);
            messageCloseTimer.Elapsed += async (object? sender, System.Timers.ElapsedEventArgs a) =>
            {
                messageCloseTimer.Stop();
                // Cleared on the renderer's context; a message that came meanwhile has started the
                // timer again and stays.
                await InvokeAsync(() =>
                {
                    if (messageCloseTimer.Enabled) return;
                    message = null;
                    StateHasChanged();
                });
            };
        }
        messageCloseTimer.Start();
    }

    /// <summary>
    /// A null window means the current one.
    /// </summary>
    public Task CloseModal(IModalWindow? window, ModalButtonType result = ModalButtonType.Close)
        => closeModal((ModalWindow?)window ?? currentModal!, result);

    protected async Task closeModal(ModalWindow modal, ModalButtonType result = ModalButtonType.Close)
    {
        // Closing with Result skips the window's Result callback; otherwise a callback, when
        // present, can keep the window open by returning false.
        bool canClose = (modal.Result == null) || (result == ModalButtonType.Result) || await modal.Result(result, modal?.TargetModel);
        if (canClose)
        {
            // Closing the current window brings back the one beneath it, while closing a covered
            // window only removes it from the stack; visibility then follows whether any window is
            // current.
            if (modal == currentModal) currentModal = CollectionHelpers.Pop(modals);
            else modals.Remove(modal);
            IsVisible = currentModal != null;
            await InvokeAsync(StateHasChanged);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // Disposes the shared message timer.
        if (disposing) messageCloseTimer?.Dispose();
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Error and Warning get their own titles; any other level shows Info.
    /// </summary>
    protected string getToastTypeTitle(MessageLevel level)
        => level switch
        {
            MessageLevel.Error => "Chyba",
            MessageLevel.Warning => "Varování",
            _ => "Info",
        };
}
