/*
 * Has the same shape as MessageEventArgs, a text plus a log level that defaults to Information. It
 * is a distinct type, so handlers can tell the two kinds apart.
 */
using Microsoft.Extensions.Logging;

namespace Elvavex.BlazorAdmin.Models
{
    public class ModalMessageEventArgs
    {
        public string Message { get; set; }
        public LogLevel Level { get; set; }

        public ModalMessageEventArgs()
        {

        }

        public ModalMessageEventArgs(string message, LogLevel level = LogLevel.Information)
        {
            this.Message = message;
            this.Level = level;
        }
    }

}
