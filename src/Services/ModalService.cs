/*
 * Routes modal windows, popup messages and a progress window to callbacks supplied through Init,
 * usually from one IModalImplementation. Each Show method builds ModalOptions with createOptions,
 * wraps them in a ModalWindow whose Result callback receives the pressed button, and hands it to
 * the show callback inside runWithTry, which turns failures into error popups. Popup messages sent
 * before Init are kept in a list and flushed once a message callback exists, while modal requests
 * made through onShowModal before Init are dropped. Errors raised through the exception
 * notification service also become error popups until Dispose removes the subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Elvavex.BlazorAdmin.Components.Modals;
using Elvavex.BlazorAdmin.Models;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using System.ComponentModel;
using System.Linq.Expressions;
using Elvavex.Helpers;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;

namespace Elvavex.BlazorAdmin.Services
{
    public class ModalService : IModalService, IDisposable
    {
        Microsoft.Extensions.Logging.ILoggerFactory loggerFactory;
        IExceptionNotificationService exceptionNotificationService;
        EditableService editableService;
        public ModalService(ILoggerFactory loggerFactory, IExceptionNotificationService exceptionNotificationService, EditableService editableService, IJSRuntime jsRuntime)
        {
            this.loggerFactory = loggerFactory;
            this.exceptionNotificationService = exceptionNotificationService;
            // The subscription is removed in Dispose; until then the notification service holds a
            // reference to this instance.
            exceptionNotificationService.OnException += ExceptionNotificationService_OnException;
            this.editableService = editableService;
            this.jsRuntime = jsRuntime;
        }

        /// <summary>
        /// The returned task is not awaited, so the handler returns once ShowMessageAsync reaches
        /// its first incomplete await; the popup stays for 10000.
        /// </summary>
        private void ExceptionNotificationService_OnException(object? sender, string e)
        {
            ShowMessageAsync(MessageLevel.Error, e, timeout: 10000);
        }

        /// <summary>
        /// DefaultOptions starts as this same shared instance, so its button table is shared by
        /// every service that has not assigned DefaultOptions; createOptions reads buttons from
        /// DefaultOptions, while ProgressControl.Finish reads straight from this static one.
        /// </summary>
        public static ModalOptions ModalDefaultOptions = new ModalOptions { Buttons = ModalButton.DefaultButtons };
        public ModalOptions DefaultOptions { get; set; } = ModalDefaultOptions;
        /// <summary>
        /// Set only by Init(IModalImplementation); the modal state methods read CurrentWindow from
        /// it, so after the obsolete Init they find no window.
        /// </summary>
        IModalImplementation? implementation = null;
        IJSRuntime jsRuntime;
        Func<IModalWindow, Task>? onShowModalEvent = null;
        Func<MessageLevel, string, string, int, Task>? onShowMessageEvent = null;
        Func<IModalWindow, ModalButtonType, Task>? onCloseEvent = null;
        /// <summary>
        /// Pending popups; showMessages empties it only while onShowMessageEvent is set.
        /// </summary>
        internal List<PopupMessage> messages = new List<PopupMessage>();

        /// <summary>
        /// Sets the three callbacks but leaves implementation null, so SetModalStateValueAsync does
        /// nothing and GetModalStateValueAsync returns its nullValue.
        /// </summary>
        [Obsolete("Use Init(IModalImplementation)")]
        public async Task Init(Func<IModalWindow, Task> onShowModal, Func<MessageLevel, string, string, int, Task> onShowMessage, Func<IModalWindow, ModalButtonType, Task> onClose)
        {
            this.onShowModalEvent = onShowModal;
            this.onCloseEvent = onClose;
            this.onShowMessageEvent = onShowMessage;
            // Flushes any messages queued before the callbacks existed.
            await showMessages();
        }


        public async Task Init(IModalImplementation implementation)
        {
            this.implementation = implementation;
            this.onShowModalEvent = implementation.ShowModal;
            this.onCloseEvent = implementation.CloseModal;
            this.onShowMessageEvent = implementation.ShowMessage;
            await showMessages();
        }

        /// <summary>
        /// Does nothing, not even init, when no show callback is set. render picks the content: a
        /// string becomes raw markup, a render delegate is run and its returned getter kept, null
        /// leaves Content unset, and any other type throws. The throw and init both run outside
        /// runWithTry, so their exceptions reach the caller.
        /// </summary>
        async Task onShowModal(ModalOptions opts, Func<ModalButtonType, object?, Task<bool>>? complete, Func<ModalOptions, Task<object?>>? init, object? render)
        {
            if (onShowModalEvent != null)
            {
                var modal = new ModalWindow()
                {
                    ModalService = this,
                    ModalOptions = opts,
                    Result = complete,
                };
                switch (render)
                {
                    case string renderString:
                        // MarkupString inserts the string as HTML without encoding it.
                        modal.Content = (b) => b.AddContent(0, new MarkupString(renderString));
                        break;

                    case Func<RenderTreeBuilder, Func<object?>> renderContent:
                        // Runs each time Content renders, so getResultModel always holds the
                        // getter from the latest render.
                        modal.Content = (b) => modal.getResultModel = renderContent.Invoke(b);
                        break;

                    default:
                        if(render != null)
                            throw new NotImplementedException($"Modal type {render.GetType().FullName} is not implemented");
                        break;
                }
                if (init != null)
                    await init.Invoke(opts);
                await runWithTry(async () => await onShowModalEvent.Invoke(modal));
            }
        }

        async Task onClose(IModalWindow window, ModalButtonType result)
        {
            if (onCloseEvent != null)
                await onCloseEvent.Invoke(window, result);
        }

        async Task onShowMessage(MessageLevel level, string text, string? detailInfo, int timeout)
        {
            messages.Add(new PopupMessage { Level = level, Text = text, Info = detailInfo, Timeout = timeout });
            await showMessages();
        }

        /// <summary>
        /// Loops over a snapshot so entries can be removed while iterating. Each message is removed
        /// before its callback runs; if a callback throws, the loop stops and the later messages
        /// stay queued for the next flush.
        /// </summary>
        async Task showMessages()
        {
            if (onShowMessageEvent != null)
                foreach (var msg in messages.ToArray())
                {
                    messages.Remove(msg);
                    await onShowMessageEvent(msg.Level, msg.Text, msg.Info, msg.Timeout);
                }
        }

        /// <summary>
        /// Yes/no window that cannot be dismissed by the close button or background; its Result
        /// returns resultAction's answer, or false when resultAction is null.
        /// </summary>
        public async Task ShowConfirmAsync(string title, object? text, Func<ModalButtonType, Task<bool>>? resultAction)
        {
            var opts = createOptions("yes", "no");
            opts.Title = title;
            opts.Content = text;
            opts.AllowCloseButton = false;
            opts.AllowCloseBackground = false;
            opts.WindowClass = "modal-confirm";
            await onShowModal(opts, async (result, model) => resultAction != null ? await resultAction(result) : false, default, default);
        }

        /// <summary>
        /// Single close button, dismissable by close button and background; Result returns
        /// closeAction's answer, or false when it is null.
        /// </summary>
        public async Task ShowMessageAsync(string title, object? text, Func<Task<bool>>? closeAction)
        {
            var opts = createOptions("close");
            opts.Title = title;
            opts.Content = text;
            opts.AllowCloseButton = true;
            opts.AllowCloseBackground = true;
            opts.WindowClass = "modal-confirm";
            await onShowModal(opts, async (result, model) => closeAction != null ? await closeAction() : false, default, default);
        }

        /// <summary>
        /// Exceptions are logged and shown through ShowExceptionAsync instead of propagating, so
        /// callers always see a completed task.
        /// </summary>
        async Task runWithTry(Func<Task> a)
        {
            try
            {
                await a();
            }
            catch (Exception ex)
            {
                await ShowExceptionAsync(ex);
            }
        }

        public async Task ShowDialogAsync(IModalWindow dialog)
        {
            await runWithTry(async () =>
            {
                await onShowModalEvent!(dialog);
            });
        }

        /// <summary>
        /// With no window given, the close callback receives null.
        /// </summary>
        public async Task CloseAsync(ModalButtonType result = ModalButtonType.Close, IModalWindow? modalWindow = null)
        {
            await onClose(modalWindow!, result);
        }

        public async Task EditableAsync<T>(string title, object? text, EditableContext context, Func<bool, T, Task<bool>> result)
        {
            // The target is checked for null before the editable, so a null target reports the
            // model error even when no editable exists.
            var editable = editableService.GetEditable(context.Target!);
            var target = context.GetTarget<T>(editable);
            if (target == null)
                throw new Exception("Model cannot be null for modal editable.");
            if (editable == null)
                throw new Exception("Model is not editable.");
            var opts = editable.GetOptions(context);
            var mopts = new ModalOptions
            {
                Title = opts.EditTitle,
                Description = opts.EditDescription,
                Buttons = editableService.Options.AutoSave && opts.AllowAutosave ? ModalButton.GetButtons(ModalButtonType.Save) : ModalButton.GetButtons(ModalButtonType.WriteChanges, ModalButtonType.Cancel),
                CustomActions = editable.GetCustomActions(context),
                Size = ModalDisplaySize.Default,
            };
            var modal = new ModalWindow
            {
                ModalService = this,
                ModalOptions = mopts,
                TargetModel = target,
                editable = editable,
                context = context,
                editableOptions = opts,
                editableIsCreate = context.ForCreate,
                Result = async (btn, t) =>
                {
                    try
                    {
                        // Validation runs only for WriteChanges without autosave. Example:
                        // autosave off, WriteChanges pressed, Validate returns false → returns
                        // false and result is never called. With autosave, pressing Save calls
                        // result(false, model), because the flag tests for WriteChanges only.
                        var save = btn == ModalButtonType.WriteChanges && (!editableService.Options.AutoSave || !opts.AllowAutosave);
                        if (save)
                        {
                            //validate
                            save = await context.Validate();
                            if (!save)
                                return false;
                        }
                        return await result(btn == ModalButtonType.WriteChanges, (T)t!);
                    }
                    catch (Exception ex)
                    {
                        await ShowExceptionAsync(ex);
                        return false;
                    }
                }

            };
            context.ModalWindow = modal;
            await runWithTry(async () =>
            {
                await onShowModalEvent!(modal);
            });
        }

        /// <summary>
        /// Each button name is looked up in DefaultOptions.Buttons; a name missing there is added
        /// with GetValueOrDefault's default. Called with no names, the options start with no
        /// buttons.
        /// </summary>
        protected virtual ModalOptions createOptions(params string[] buttons)
        {
            var opts = new ModalOptions();
            foreach (var b in buttons)
                opts.Buttons.Add(b, DefaultOptions.Buttons!.GetValueOrDefault(b));
            return opts;
        }

        /// <summary>
        /// Spinner markup with one cancel button; Result runs onCancel and then always returns
        /// true, and the init wrapper returns default, so no model is produced.
        /// </summary>
        public async Task ShowLoadingAsync(string title, Func<ModalOptions, Task>? init = null, Func<ModalButtonType, Task>? onCancel = null)
        {
            var opts = createOptions("cancel");

            opts.Title = title;
            opts.AllowCloseBackground = false;
            opts.AllowCloseBackground = false;
            opts.WindowClass = "modal-loading";

            await onShowModal(opts, async (result, model) => { if (onCancel != null) await onCancel(result); return true; }, async o =>
                {
                    if (init != null)
                        await init(o);
                    return default;
                }, "<span class=\"loading\"></span>");
        }

        /// <summary>
        /// The captured local initial is shared by all four delegates: init sets the starting
        /// value, OnChange overwrites it on each edit, the render getter returns it and postAction
        /// receives it. postAction runs inside runWithTry, so Result returns true even when
        /// postAction throws.
        /// </summary>
        public async Task ShowInputAsync<T>(string title, object? label, Func<ModalButtonType, T, Task>? postAction, Func<ModalOptions, Task<T?>>? init = null)
        {
            var opts = createOptions("ok", "cancel");
            opts.Title = title;
            opts.Content = label;
            opts.AllowCloseButton = false;
            opts.AllowCloseBackground = false;
            opts.WindowClass = "modal-input";
            var initial = default(T?);

            await onShowModal(opts, async (result, model) =>
            {
                await runWithTry(() => postAction?.Invoke(result, initial!) ?? Task.CompletedTask);
                return true;
            }, async o =>
            {
                // Without init, initial keeps default(T) and that is the value returned.
                return initial = init != null ? await init(o) : initial;
            }, (Func<RenderTreeBuilder, Func<object?>>)((b) =>
            {
                b.OpenComponent<ModalInput<T>>(1);
                // TypeCheck fixes the attribute value's type at compile time; the sequence numbers
                // are constants so the render tree can be diffed between renders.
                b.AddAttribute(10, nameof(ModalInput<T>.Model), TypeCheck(initial));
                b.AddAttribute(11, nameof(ModalInput<T>.Options), TypeCheck(opts));
                b.AddAttribute(12, nameof(ModalInput<T>.OnChange), (Action<T?>)(r => initial = r));
                // Key presses go to onInputKeyPress, which may close the window with the mapped
                // button.
                b.AddAttribute(13, nameof(ModalInput<T>.OnKeyPress), (Action<KeyboardEventArgs>)(async e => await onInputKeyPress(e, opts)));
                b.CloseComponent();
                return () => initial;
            }));
        }

        /// <summary>
        /// For the memo edit type keys are left to the input itself; other edit types map Enter to
        /// the first ok/yes button and Escape to the first cancel/no button. If no such button exists,
        /// FirstOrDefault yields a default entry and its Value is dereferenced.
        /// </summary>
        async Task onInputKeyPress(KeyboardEventArgs e, ModalOptions opts)
        {
            switch (opts.EditType)
            {
                case ModalEditType.MemoEdit:
                    break;
                default:
                    if (e.Key == "Enter")
                        await CloseAsync((ModalButtonType)opts.Buttons.FirstOrDefault(it => it.Key == "ok" || it.Key == "yes").Value.Type);
                    if (e.Key == "Escape")
                        await CloseAsync((ModalButtonType)opts.Buttons.FirstOrDefault(it => it.Key == "cancel" || it.Key == "no").Value.Type);
                    break;
            }
        }

        /// <summary>
        /// A window with no buttons that cannot be dismissed. The control is returned right after
        /// the show callback completes, perhaps before ModalProgress has rendered; its methods wait
        /// for the captured component.
        /// </summary>
        public async Task<IProgressControl?> ShowProgressAsync(string title)
        {
            var opts = createOptions();
            opts.Title = title;
            opts.AllowCloseButton = false;
            opts.AllowCloseBackground = false;
            opts.WindowClass = "modal-progress";
            var control = new ProgressControl
            {
                options = opts,
            };
            // Result forwards the pressed button to control.OnClose if one is assigned, then
            // returns true.
            await onShowModal(opts, async (result, model) =>
                {
                    if (control.OnClose != null)
                        await control.OnClose(result);
                    return true;
                }, default, (Func<RenderTreeBuilder, Func<object?>>)((b) =>
            {
                b.OpenComponent<ModalProgress>(1);
                // Stores the rendered ModalProgress instance so the control can drive it.
                b.AddComponentReferenceCapture(20, e => control.progress = (ModalProgress)e);
                b.CloseComponent();
                return () => null;
            }));
            return control;
        }

        /// <summary>
        /// message, when given, replaces ex.Message in both the log entry and the popup;
        /// NoLogException instances are shown but never logged.
        /// </summary>
        public async Task ShowExceptionAsync(Exception ex, string? message = null, bool logException = true)
        {
            if (logException && ex is not NoLogException)
            {
                var logger = loggerFactory.CreateLogger("global");
                logger.LogError(ex, message ?? ex.Message);
            }

            // Error popups use a 10000 timeout, and the detail text comes from ExceptionHelpers.
            await ShowMessageAsync(MessageLevel.Error, message ?? ex.Message, detailInfo: Helpers.ExceptionHelpers.GetDetailedInfo(ex, true), timeout: 10000);
        }

        /// <summary>
        /// Logging is off by default. When on, detail is appended after a newline, e.g. text
        /// "Saved" with detailInfo "id 5" logs "Saved\nid 5"; a level outside the switch is not
        /// logged.
        /// </summary>
        public async Task ShowMessageAsync(MessageLevel level, string text, string? detailInfo = null, bool logMessage = false, int timeout = 10000)
        {
            if (logMessage)
            {
                var logger = loggerFactory.CreateLogger("global");
                string msg = text + (!string.IsNullOrEmpty(detailInfo) ? "\n" + detailInfo : "");
                switch (level)
                {
                    case MessageLevel.Error:
                        logger.LogError(msg);
                        break;
                    case MessageLevel.Information:
                    case MessageLevel.Success:
                        logger.LogInformation(msg);
                        break;
                    case MessageLevel.Warning:
                        logger.LogWarning(msg);
                        break;
                }
            }
            await onShowMessage(level, text, detailInfo, timeout);
        }

        public void Dispose()
        {
            exceptionNotificationService.OnException -= ExceptionNotificationService_OnException;
        }

        /// <summary>
        /// Creates the state dictionary on first use; without an implementation or current window
        /// the call does nothing.
        /// </summary>
        public Task SetModalStateValueAsync(string key, object? value)
        {
            var modal = implementation?.CurrentWindow;
            if (modal != null)
            {
                //Ensure state exists
                modal.State ??= new Dictionary<string, object?>();
                modal.State.SetValue(key, value);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns nullValue when there is no current window; otherwise nullValue is passed to
        /// GetValue as the fallback.
        /// </summary>
        public Task<T?> GetModalStateValueAsync<T>(string key, T? nullValue)
        {
            var res = nullValue;
            var modal = implementation?.CurrentWindow;
            if (modal != null)
            {
                //Ensure state exists
                modal.State ??= new Dictionary<string, object?>();
                res = modal.State.GetValue(key, res);
            }
            return Task.FromResult(res);
        }

        /// <summary>
        /// Creates a window bound to this service without showing it; pass it to ShowDialogAsync to
        /// display it.
        /// </summary>
        public IModalWindow CreateDialog() => new ModalWindow { ModalService = this };

        /// <summary>
        /// Calls a page script function; JavaScript errors are logged and not rethrown.
        /// </summary>
        public async Task ShowSystemLoading()
        {
            try
            {
                await jsRuntime.InvokeVoidAsync("webTools.showLoading");
            }
            catch (Exception ex)
            {
                LogHelper.LogException<ModalService>(ex, "Error on 'webTools.showLoading': " + ex.Message);
            }
        }

        /// <summary>
        /// Counterpart of ShowSystemLoading, with the same logging of script errors.
        /// </summary>
        public async Task HideSystemLoading()
        {
            try
            {
                await jsRuntime.InvokeVoidAsync("webTools.hideLoading");
            }
            catch (Exception ex)
            {
                LogHelper.LogException<ModalService>(ex, "Error on 'webTools.hideLoading': " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards progress calls to the ModalProgress component, keeping the counters both in its
        /// own properties and in the component's Status.
        /// </summary>
        public class ProgressControl : IProgressControl
        {
            internal ModalProgress? progress { get; set; }
            internal ModalOptions? options { get; set; }
            public Func<Task>? OnFinish { get; set; }
            /// <summary>
            /// Reading always gives null and assigning always throws.
            /// </summary>
            public Func<ProgressChangeEventArgs, Task>? OnChange { get => null; set => throw new NotImplementedException("OnChange is not implemented in modal progress control"); }
            public int MainIndex { get; set; } = 0;
            public int SlaveIndex { get; set; } = 0;
            public int MainCount { get; set; } = 0;
            public int SlaveCount { get; set; } = 0;
            /// <summary>
            /// Polls every 100 ms until the component reference is captured, with no time limit on
            /// the wait.
            /// </summary>
            private async Task withProgress(Func<ModalProgress, Task> action)
            {
                while (progress == null)
                    await Task.Delay(100);
                await action(progress!);
            }
            /// <summary>
            /// A null argument leaves that index unchanged; each given value is written to the
            /// property and to Status before the refresh.
            /// </summary>
            public async Task SetProgress(int? mainIndex, int? slaveIndex = null)
            {
                await withProgress(async p =>
                {
                    if (mainIndex.HasValue)
                        MainIndex = p.Status.MainIndex = mainIndex.Value;
                    if (slaveIndex.HasValue)
                        SlaveIndex = p.Status.SlaveIndex = slaveIndex.Value;
                    await p.Refresh();
                });
            }

            public async Task Init(int mainCount, int slaveCount = 0)
            {
                await withProgress(async p =>
                {
                    p.Status.MainCount = MainCount = mainCount;
                    p.Status.SlaveCount = SlaveCount = slaveCount;
                    await p.Refresh();
                });
            }

            public string GetLog()
            {
                // Reads the component directly without waiting, so it needs the component to be
                // rendered already.
                return progress!.GetLog();
            }

            public async Task LogMessage(string message, MessageLevel level)
            {
                await withProgress(async p => await p.AddMessage(message, level));
            }

            public Func<ModalButtonType, Task>? OnClose { get; set; }

            /// <summary>
            /// After the component finishes, the window becomes dismissable and gains the ok button
            /// from the static ModalDefaultOptions, then OnFinish runs.
            /// </summary>
            public async Task Finish(string? message = null)
            {
                await withProgress(async p => await p.Finish(message));
                if (options != null)
                {
                    options.AllowCloseBackground = true;
                    options.AllowCloseButton = true;
                    options.Buttons.Add("ok", ModalDefaultOptions.Buttons!.GetValueOrDefault("ok"));
                }
                if (OnFinish != null)
                    await OnFinish();
            }

            public async Task IncrementMain(int increment = 1)
            {
                // Reads the current Status values. Example: MainIndex 3 with increment 1 →
                // SetProgress(4, current slave index); the nested wait returns at once because the
                // component already exists.
                await withProgress(async p => await SetProgress(p.Status.MainIndex + increment, p.Status.SlaveIndex));
            }

            public async Task IncrementSlave(int increment)
            {
                await withProgress(async p => await SetProgress(p.Status.MainIndex, p.Status.SlaveIndex + increment));
            }
        }

        /// <summary>
        /// A queued popup as stored by onShowMessage until showMessages delivers it.
        /// </summary>
        internal class PopupMessage
        {
            public MessageLevel Level { get; internal set; }
            public string? Text { get; internal set; }
            public string? Info { get; internal set; }
            public int Timeout { get; internal set; }
        }
    }
}
