/*
 * Models a toast that removes itself after Timeout milliseconds. StartTimer stores the removal
 * callback and arms a one-shot timer. Close stops the timer and runs the callback, and StopTimer
 * only stops the timer. StartTimer has to run before Close or StopTimer, because both use the
 * timer it creates.
 */
using System;
using Elvavex.Web;

namespace Elvavex.BlazorAdmin.Models
{
    public class ToastMessage : IDisposable
    {
        private Action remove;
        private System.Threading.Timer countdown;

        public MessageLevel Level { get; internal set; }
        public string Text { get; internal set; }
        public string Detail { get; internal set; }
        public int Timeout { get; internal set; }

        public DateTime Added { get; set; }

        internal void StartTimer(Action remove)
        {
            this.remove = remove;
            countdown = new System.Threading.Timer((e) => Close());
            // A period of -1 makes the timer fire once, Timeout milliseconds from now.
            countdown.Change(Timeout, -1);
        }

        internal void Close()
        {
            countdown.Change(-1, -1);
            remove?.Invoke();
        }

        protected virtual void Dispose(bool disposing)
        {
            countdown?.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        internal void StopTimer()
        {
            countdown.Change(-1, -1);
        }
    }

}
