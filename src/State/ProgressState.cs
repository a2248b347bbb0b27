/*
 * Tracks a long-running operation's progress values and a log of HTML-encoded messages, newest
 * first. GetMax and GetProgress feed a progress bar, and GetInfo exposes the log as markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace Elvavex.BlazorAdmin.State;

[Serializable]
public class ProgressState
{
    public int? Count { get; set; }
    public bool Undetermined { get; set; } = false;
    /// <summary>
    /// Left out of data-contract serialization, so a restored state starts with this flag false.
    /// </summary>
    [IgnoreDataMember]
    public bool IsProgress { get; set; } = false;
    public int Progress { get; set; } = 0;
    public string Title { get; set; }
    public string Description { get; set; }
    public StringBuilder ProgressInfo { get; set; } = new();

    internal void AddMessage(string addMessage, MessageType messageType)
    {
        // Inserting at index 0 puts the newest line at the top; the enum name, lowercased, becomes
        // the CSS class after "progress-info".
        ProgressInfo.Insert(0, $"<div class=\"progress-info {messageType.ToString().ToLower()}\">{DateTime.Now:HH:mm:ss} {WebUtility.HtmlEncode(addMessage)}</div>");
    }

    /// <summary>
    /// The outer message is logged as an error, then each inner exception as Warning, outermost
    /// first.
    /// </summary>
    internal void AddException(Exception exception)
    {
        // Each entry goes in at the front, so the rendered log shows the innermost warning on top
        // and the outer error below its inner warnings.
        ProgressInfo.Insert(0, $"<div class=\"progress-info error\">{DateTime.Now:HH:mm:ss} {WebUtility.HtmlEncode(exception.Message)}</div>");
        var innerException = exception.InnerException;
        while (innerException != null)
        {
            AddMessage(innerException.Message, MessageType.Warning);
            innerException = innerException.InnerException;
        }
    }

    public int GetMax()
    {
        // With no Count the bar is out of 100, so Progress reads as a percentage; Count=40 and
        // Progress=10 gives 10 of 40.
        return Undetermined ? 100 : (Count ?? 100);
    }

    public int GetProgress()
    {
        // Paired with GetMax, an undetermined run shows as a full bar, 100 of 100.
        return Undetermined ? 100 : Progress;
    }

    public MarkupString GetInfo()
    {
        // Message text was already HTML-encoded when added, so only the wrapping div tags render
        // as markup.
        return new MarkupString(ProgressInfo.ToString());
    }
}
