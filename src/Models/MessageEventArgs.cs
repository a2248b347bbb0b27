/*
 * Carries a text message with a logging severity, and the second constructor uses Information when
 * only the text is given.
 */
using Microsoft.Extensions.Logging;

namespace Elvavex.BlazorAdmin.Models
{
    public class MessageEventArgs
    {

        public string Message { get; set; }
        public LogLevel Level { get; set; }

        public MessageEventArgs()
        {

        }

        public MessageEventArgs(string message, LogLevel level = LogLevel.Information)
        {
            this.Message = message;
            this.Level = level;
        }
    }

}
