using System.Runtime.Serialization;

namespace Elvavex.BlazorAdmin.State
{
    /// <summary>
    /// Progress of a long operation and the messages collected while it runs. ProgressReducer
    /// changes it in place.
    /// </summary>
    public class ProgressState
    {
        /// <summary>
        /// Excluded from data-contract serialization, so a restored state never comes back with a
        /// progress shown as running.
        /// </summary>
        [IgnoreDataMember]
        public bool IsProgress { get; set; } = false;

        public int Progress { get; set; }

        /// <summary>
        /// Starts at 1 so a progress ratio computed before any start action never divides by zero.
        /// </summary>
        public int Count { get; set; } = 1;

        public bool Undetermined { get; set; }

        public string? Title { get; set; }

        public string? Description { get; set; }

        public List<(string message, MessageType type)> ProgressInfo { get; set; } = new List<(string message, MessageType type)>(); 

        public void AddMessage(string message, MessageType messageType)
        {
            ProgressInfo.Add((message, messageType));
        }

        /// <summary>
        /// The outer message is logged as Danger, then each inner exception as Warning, outermost
        /// first.
        /// </summary>
        public void AddException(Exception exception)
        {
            ProgressInfo.Add((exception.Message,MessageType.Danger));
            var innerException = exception.InnerException;
            while (innerException != null)
            {
                ProgressInfo.Add((innerException.Message, MessageType.Warning));
                innerException = innerException.InnerException;
            }            
        }
    }
}
