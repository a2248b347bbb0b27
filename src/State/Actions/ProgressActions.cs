/*
 * Defines the messages sent to the progress state: start, change or stop a progress run, add a
 * message, or record an exception. The start and change actions are internal. Because change
 * extends start, a change action also counts as a start action in type checks.
 */
using System;

namespace Elvavex.BlazorAdmin.State.Actions
{
    public class StopProgressAction : IStateAction
    {
        public String? InfoMessage { get; set; }

        public StopProgressAction(string? infoMessage = null) 
        {
            InfoMessage = infoMessage;
        }
    }

    public class ProgressMessageAction : IStateAction
    {
        public String? Message { get; set; }
        public MessageType MessageType { get; set; }

        public ProgressMessageAction(String message, MessageType messageType)
        {
            Message = message;  
            MessageType = messageType;
        }
    }

    public class ProgressExceptioAction : IStateAction 
    {
        public Exception Exception { get; set; }  

        public ProgressExceptioAction(Exception exception)
        {
            Exception = exception;
        }
    }

    internal class StartProgressAction : IStateAction
    {
        public bool? Undetermined { get; set; }
        public String? Title { get; set; }
        public String? Description { get; set; }
        /// <summary>
        /// Nullable fields mean "not given", and the reducer keeps the current value for any field
        /// that is null.
        /// </summary>
        public int? Count { get; set; }
    }

    internal class ChangeProgressAction : StartProgressAction
    {
        public int? Progress { get; set; }
    }
}
