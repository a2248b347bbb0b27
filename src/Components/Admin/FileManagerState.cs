/*
 * Holds one settable, nullable current-directory path string; null until assigned.
 */
namespace Elvavex.BlazorAdmin.Components.Admin
{  public class FileManagerState{
 public string? CurrentDir{get;set;}
}}
