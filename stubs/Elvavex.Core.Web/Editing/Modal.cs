// Stand-in for the framework: the dialog contracts (modal service, modal windows, buttons, options, progress).
using Elvavex.Web.Models;

namespace Elvavex.Web
{
    /// <summary>Button (result) of a modal window. OK is another name of Ok.</summary>
    public enum ModalButtonType
    {
        Close = 0,
        Ok = 1,
        OK = Ok,
        Yes = 2,
        No = 3,
        Cancel = 4,
        Create = 5,
        Save = 6,
        WriteChanges = 7,
        Confirm = 8,
        Result = 9,
    }

    /// <summary>Level of a message; the upper-case names are other names of the same levels.</summary>
    public enum MessageLevel
    {
        Information = 0,
        INFO = Information,
        Success = 1,
        Warning = 2,
        WARNING = Warning,
        Error = 3,
        EXCEPTION = Error,
    }

    public enum ModalDisplaySize
    {
        Default,
        Large,
        Maximum,
    }

    /// <summary>Kind of input shown by an input dialog.</summary>
    public enum ModalEditType
    {
        Input,
        Password,
        MemoEdit,
        DateOnly,
        DateTime,
        File,
    }

    /// <summary>A button of a modal window; Type holds the ModalButtonType value it closes the window with.</summary>
    public class ModalButton
    {
        public string Title { get; set; }
        public int Type { get; set; }

        public ModalButton() { }

        public ModalButton(string title, ModalButtonType type)
        {
            Title = title;
            Type = (int)type;
        }

        static readonly Dictionary<ModalButtonType, string> titles = new()
        {
            [ModalButtonType.Close] = "Zavřít",
            [ModalButtonType.Ok] = "OK",
            [ModalButtonType.Yes] = "Ano",
            [ModalButtonType.No] = "Ne",
            [ModalButtonType.Cancel] = "Zrušit",
            [ModalButtonType.Create] = "Vytvořit",
            [ModalButtonType.Save] = "Uložit",
            [ModalButtonType.WriteChanges] = "Uložit změny",
            [ModalButtonType.Confirm] = "Potvrdit",
            [ModalButtonType.Result] = "OK",
        };

        /// <summary>The key a button type is stored under, e.g. "ok", "yes", "writechanges".</summary>
        public static string GetKey(ModalButtonType type) => type.ToString().ToLowerInvariant();

        /// <summary>Buttons of the given types, keyed by GetKey, in the given order.</summary>
        public static Dictionary<string, ModalButton> GetButtons(params ModalButtonType[] types)
        {
            var res = new Dictionary<string, ModalButton>();
            foreach (var t in types)
                res[GetKey(t)] = new ModalButton(titles[t], t);
            return res;
        }

        /// <summary>A new set of every standard button.</summary>
        public static Dictionary<string, ModalButton> DefaultButtons =>
            GetButtons(ModalButtonType.Ok, ModalButtonType.Yes, ModalButtonType.No, ModalButtonType.Cancel, ModalButtonType.Close,
                ModalButtonType.Save, ModalButtonType.Create, ModalButtonType.WriteChanges, ModalButtonType.Confirm);
    }

    /// <summary>What a modal window shows and how it may be closed.</summary>
    public class ModalOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>A string is shown as markup; anything else as content.</summary>
        public object Content { get; set; }
        public Dictionary<string, ModalButton> Buttons { get; set; } = new();
        public bool AllowCloseButton { get; set; } = true;
        public bool AllowCloseBackground { get; set; } = true;
        public string WindowClass { get; set; }
        public string CssClass { get; set; }
        public ModalDisplaySize Size { get; set; } = ModalDisplaySize.Default;
        public ModalEditType EditType { get; set; } = ModalEditType.Input;
        public IEnumerable<IEditableAction> CustomActions { get; set; }
    }

    /// <summary>A window shown by the modal service.</summary>
    public interface IModalWindow
    {
        ModalOptions ModalOptions { get; set; }
        /// <summary>The window's own content, shown instead of ModalOptions.Content.</summary>
        Microsoft.AspNetCore.Components.RenderFragment Content { get; set; }
        /// <summary>Values kept with the window while it is open (e.g. the selected tab of a form).</summary>
        Dictionary<string, object> State { get; set; }
    }

    /// <summary>The component that displays the windows and messages of a modal service.</summary>
    public interface IModalImplementation
    {
        IModalWindow CurrentWindow { get; }
        Task ShowModal(IModalWindow modal);
        Task CloseModal(IModalWindow window, ModalButtonType result = ModalButtonType.Close);
        Task ShowMessage(MessageLevel level, string text, string detailInfo, int timeout);
    }

    /// <summary>Dialogs and pop-up messages of one user's circuit.</summary>
    public interface IModalService
    {
        Task Init(IModalImplementation implementation);
        Task ShowConfirmAsync(string title, object text, Func<ModalButtonType, Task<bool>> resultAction);
        Task ShowMessageAsync(string title, object text, Func<Task<bool>> closeAction);
        Task ShowMessageAsync(MessageLevel level, string text, string detailInfo = null, bool logMessage = false, int timeout = 10000);
        Task ShowDialogAsync(IModalWindow dialog);
        Task CloseAsync(ModalButtonType result = ModalButtonType.Close, IModalWindow modalWindow = null);
        Task EditableAsync<T>(string title, object text, EditableContext context, Func<bool, T, Task<bool>> result);
        Task ShowLoadingAsync(string title, Func<ModalOptions, Task> init = null, Func<ModalButtonType, Task> onCancel = null);
        Task ShowInputAsync<T>(string title, object label, Func<ModalButtonType, T, Task> postAction, Func<ModalOptions, Task<T>> init = null);
        Task<IProgressControl> ShowProgressAsync(string title);
        Task ShowExceptionAsync(Exception ex, string message = null, bool logException = true);
        Task SetModalStateValueAsync(string key, object value);
        Task<T> GetModalStateValueAsync<T>(string key, T nullValue);
        IModalWindow CreateDialog();
        Task ShowSystemLoading();
        Task HideSystemLoading();
    }

    /// <summary>Progress of a long action shown in a dialog.</summary>
    public interface IProgressControl
    {
        Func<Task> OnFinish { get; set; }
        Func<ProgressChangeEventArgs, Task> OnChange { get; set; }
        Func<ModalButtonType, Task> OnClose { get; set; }
        int MainIndex { get; set; }
        int SlaveIndex { get; set; }
        int MainCount { get; set; }
        int SlaveCount { get; set; }
        Task SetProgress(int? mainIndex, int? slaveIndex = null);
        Task Init(int mainCount, int slaveCount = 0);
        string GetLog();
        Task LogMessage(string message, MessageLevel level);
        Task Finish(string message = null);
        Task IncrementMain(int increment = 1);
        Task IncrementSlave(int increment);
    }

    /// <summary>A change of the progress of a long action.</summary>
    public class ProgressChangeEventArgs : EventArgs
    {
        public int MainIndex { get; set; }
        public int MainCount { get; set; }
        public int SlaveIndex { get; set; }
        public int SlaveCount { get; set; }
        public string Message { get; set; }
    }
}
