using Microsoft.AspNetCore.Components;
using System.Text;
using Elvavex.Web;

namespace Elvavex.BlazorAdmin.Components.Modals
{
    /// <summary>
    /// Postup v dlouhé akci
    /// </summary>
    public class ProgressStatus
    {
        /// <summary>
        /// Počet prvků hlavní akce
        /// </summary>
        public int MainCount { get; set; }=0;

        /// <summary>
        /// Index hlavní akce
        /// </summary>
        public int MainIndex { get; set; }=0;

        /// <summary>
        /// Počet prvků podřízené akce
        /// </summary>
        public int SlaveCount { get; set; }=0;

        /// <summary>
        /// Index podřízené akce
        /// </summary>
        public int SlaveIndex { get; set; }=0;

        /// <summary>
        /// Akce ukončena
        /// </summary>
        public bool Finished { get; set; } = false;
    }

    /// <summary>
    /// Indikátor průběhu akce
    /// </summary>
    public class ProgressComponent : ComponentBase
    {


        /// <summary>
        /// Celková kvocity procenta hlavní akce
        /// </summary>
        protected int main => Status.MainCount != 0? (int)Math.Round(100.0 * Status.MainIndex / Status.MainCount) : 0;

        /// <summary>
        /// Celková kvocity procenta podřízené akce
        /// </summary>
        protected int slave => Status.SlaveCount != 0? (int)Math.Round(100.0 * Status.SlaveIndex / Status.SlaveCount) : 0;

        /// <summary>
        /// Stav akce (tato vlastnost je RO)
        /// </summary>
        public ProgressStatus Status { get; private set; } = new ProgressStatus();

        /// <summary>
        /// Nová zpráva v logu
        /// </summary>
        /// <param name="message">Text zprávy</param>
        public async Task AddMessage(string message, MessageLevel level = MessageLevel.INFO)
        {
            // InvokeAsync allows this to be called from outside the renderer's context, e.g.
            // during a long action; the log is changed there too, not while it is rendered.
            await InvokeAsync(() => addToLog(message,level));
            await InvokeAsync(StateHasChanged);
        }



        /// <summary>
        /// Log úspěšné akce
        /// </summary>
        protected StringBuilder log { get; set; } = new StringBuilder();

        /// <summary>
        /// Získání celého loggu
        /// </summary>
        public string GetLog()
        {
            return log.ToString();
        }

        /// <summary>
        /// Přidá zprávu do logu
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        private void addToLog(string message, MessageLevel level)
        {
            // Every entry gets a class from its level in lower case; only warnings and exceptions
            // also get a text colour.
            string css = "level-" + level.ToString().ToLower();
            switch (level)
            {
                case MessageLevel.WARNING: css += " text-warning"; break;
                case MessageLevel.EXCEPTION: css += " text-danger"; break;
            }
            // Entries are inserted at the front, so the log shows the newest message first; the
            // message is inserted as markup without escaping.
            log.Insert(0, $"<div class=\"{css}\">{DateTime.Now.ToString("HH:mm:ss")} {message}</div>");
        }

        /// <summary>
        /// Ukončí animaci a zobrazí dodanou zprávu v modálním okně
        /// </summary>
        /// <param name="message">text zprávy k zobrazení v modálním okně</param>
        public async Task Finish(string? message = null)
        {
            // A null or empty message only marks the action as finished and adds no log line.
            if (!string.IsNullOrEmpty(message)) await InvokeAsync(() => addToLog(message, MessageLevel.INFO));
            Status.Finished = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Může být užitečné, pokud jsou předávaný objekty přímo ovládavány pomocí referencí na součást
        /// </summary>
        public async Task Refresh()
        {
            await InvokeAsync(StateHasChanged);
        }
    }
}
