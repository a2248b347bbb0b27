// Stand-in for the framework: exception notifications shown to the user and the exception that is shown but never logged.
namespace Elvavex.Web
{
    /// <summary>Spreads notices of exceptions to every listener (e.g. the modal service of each circuit).</summary>
    public interface IExceptionNotificationService
    {
        event EventHandler<string> OnException;
        void Notify(string message);
        void Notify(Exception exception);
    }

    public class ExceptionNotificationService : IExceptionNotificationService
    {
        public event EventHandler<string> OnException;

        public void Notify(string message) => OnException?.Invoke(this, message);

        public void Notify(Exception exception)
        {
            if (exception != null) Notify(exception.Message);
        }
    }

    /// <summary>An exception that is shown to the user but not written to the log.</summary>
    public class NoLogException : Exception
    {
        public NoLogException(string message) : base(message) { }
        public NoLogException(string message, Exception innerException) : base(message, innerException) { }
    }
}
