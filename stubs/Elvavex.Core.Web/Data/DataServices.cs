// Stand-in for the framework: data services (mail messages, reports, translations, saving uploaded images and files).
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Web.Services
{
    /// <summary>Mail messages written from the template named by a <see cref="MailConfig"/>.</summary>
    public class MessageService
    {
        /// <summary>The HTML of the config's template with the config's own values filled in.</summary>
        public Task<string> PreviewMessageAsync(MailConfig config) => Task.FromResult(Render(config, null));

        /// <summary>
        /// Writes a message from the config (the template filled with the config's values and then the
        /// given ones) to <c>/tmp/messages</c> and stores its <see cref="Message"/> record.
        /// </summary>
        public Task<Message> CreateMessageAsync(MailConfig config, object values = null)
        {
            var message = new Message
            {
                SiteName = config.SiteName,
                MailConfig = config.UUID,
                Subject = config.Subject,
                Sender = config.SenderAddress,
                Recipients = config.RecipientAddresses,
            };
            message.Text = $"/tmp/messages/{message.UUID}.html";
            try
            {
                var path = Environment.Current.MapVirtualPath(message.Text);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Render(config, values));
            }
            catch (Exception ex)
            {
                message.Error = ex.Message;
                message.Status = MessageStatus.Error;
            }
            message.Add();
            return Task.FromResult(message);
        }

        /// <summary>
        /// Fills "{{Name}}" (or "@Model.Name") in the template with the property Name of the values,
        /// else of the config. Values are HTML-encoded.
        /// </summary>
        public string Render(MailConfig config, object values)
        {
            var template = File.ReadAllText(TemplatePath(config));
            return Regex.Replace(template, @"\{\{\s*(?:Model\.)?([\w.]+)\s*\}\}|@Model\.([\w.]+)", m =>
            {
                var name = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                var value = find(values, name, out var found) ?? (found ? null : find(config, name, out found));
                return found ? WebUtility.HtmlEncode(value?.ToString() ?? "") : m.Value;
            });
        }

        /// <summary>The template file: the view name under the data folder's "mails" folder, or as a path in the data folder (".html" may be left out).</summary>
        public string TemplatePath(MailConfig config)
        {
            if (string.IsNullOrWhiteSpace(config?.MailViewName)) throw new InvalidOperationException($"Mail '{config?.UUID}' names no template.");
            var name = config.MailViewName.Trim();
            foreach (var candidate in new[] { "mails/" + name, name, "mails/" + name + ".html", name + ".html" })
            {
                var path = Environment.Current.MapVirtualPath(candidate);
                if (File.Exists(path)) return path;
            }
            throw new FileNotFoundException($"Mail template '{name}' was not found.", name);
        }

        private static object find(object source, string name, out bool found)
        {
            found = false;
            if (source == null) return null;
            if (source is IDictionary<string, object> dict) { found = dict.TryGetValue(name, out var v); return v; }
            if (source is IDictionary<string, string> sdict) { found = sdict.TryGetValue(name, out var v); return v; }
            var prop = source.GetType().GetProperty(name);
            if (prop == null) return null;
            found = true;
            return prop.GetValue(source);
        }
    }

    /// <summary>Reports: the data file of a <see cref="ReportConfig"/> (JSON array or CSV) shown as an HTML table.</summary>
    public class ReportService
    {
        public ReportConfig Get(string uuid, string siteName)
            => new ReportConfig { UUID = uuid, SiteName = string.IsNullOrEmpty(siteName) ? "base" : siteName }.AsActual(false);

        /// <summary>
        /// The report as an HTML table. <paramref name="parameters"/> (an object or a dictionary) keeps
        /// only the rows whose columns equal its values; <paramref name="withTitle"/> adds the title and the row count.
        /// </summary>
        public Task<string> GetAsHtml(ReportConfig report, object parameters = null, bool withTitle = false)
        {
            if (report == null) throw new ArgumentNullException(nameof(report), "The report does not exist.");
            var (columns, rows) = ReadData(report);
            if (parameters != null)
            {
                var filter = parameters as IDictionary<string, object>
                             ?? parameters.GetType().GetProperties().ToDictionary(it => it.Name, it => it.GetValue(parameters));
                rows = rows.Where(r => filter.All(f => r.TryGetValue(f.Key, out var v) && v == f.Value?.ToString())).ToList();
            }
            var sb = new StringBuilder();
            if (withTitle)
                sb.Append("<h3>").Append(WebUtility.HtmlEncode(string.IsNullOrEmpty(report.Title) ? report.UUID : report.Title)).Append("</h3>")
                  .Append("<p class=\"report-count\">").Append(rows.Count).Append(" rows</p>");
            sb.Append("<table class=\"table table-sm table-striped report\"><thead><tr>");
            foreach (var c in columns) sb.Append("<th>").Append(WebUtility.HtmlEncode(c)).Append("</th>");
            sb.Append("</tr></thead><tbody>");
            foreach (var row in rows)
            {
                sb.Append("<tr>");
                foreach (var c in columns) sb.Append("<td>").Append(WebUtility.HtmlEncode(row.TryGetValue(c, out var v) ? v : "")).Append("</td>");
                sb.Append("</tr>");
            }
            sb.Append("</tbody></table>");
            return Task.FromResult(sb.ToString());
        }

        /// <summary>The columns and rows of the report's data file.</summary>
        public (List<string> columns, List<Dictionary<string, string>> rows) ReadData(ReportConfig report)
        {
            if (string.IsNullOrWhiteSpace(report.DataFile)) throw new InvalidOperationException($"Report '{report.UUID}' names no data file.");
            var path = new[] { report.DataFile, "reports/" + report.DataFile }.Select(Environment.Current.MapVirtualPath).FirstOrDefault(File.Exists)
                       ?? throw new FileNotFoundException($"Data file '{report.DataFile}' was not found.", report.DataFile);
            var text = File.ReadAllText(path);
            var columns = new List<string>();
            var rows = new List<Dictionary<string, string>>();
            if (text.TrimStart().StartsWith("["))
            {
                using var doc = JsonDocument.Parse(text);
                foreach (var item in doc.RootElement.EnumerateArray())
                {
                    var row = new Dictionary<string, string>();
                    if (item.ValueKind == JsonValueKind.Object)
                        foreach (var p in item.EnumerateObject())
                        {
                            if (!columns.Contains(p.Name)) columns.Add(p.Name);
                            row[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.ValueKind == JsonValueKind.Null ? "" : p.Value.GetRawText();
                        }
                    rows.Add(row);
                }
                return (columns, rows);
            }
            var lines = text.Split('\n').Select(it => it.TrimEnd('\r')).Where(it => it.Length > 0).ToList();
            if (lines.Count == 0) return (columns, rows);
            char sep = lines[0].Count(c => c == ';') > lines[0].Count(c => c == ',') ? ';' : ',';
            columns = splitCsv(lines[0], sep);
            foreach (var line in lines.Skip(1))
            {
                var values = splitCsv(line, sep);
                rows.Add(columns.Select((c, i) => (c, v: i < values.Count ? values[i] : "")).ToDictionary(it => it.c, it => it.v));
            }
            return (columns, rows);
        }

        private static List<string> splitCsv(string line, char sep)
        {
            var result = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else sb.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == sep) { result.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            result.Add(sb.ToString());
            return result;
        }
    }

    /// <summary>Languages and the translations of content properties, kept in a repository.</summary>
    public class TranslationService
    {
        public List<Language> GetAllLanguages(string repository)
        {
            using var ctx = RepositoryDbContext.Create<Language>(repository);
            return ctx.Contents<Language>().AsNoTracking().ToList().OrderBy(it => it.Order).ThenBy(it => it.Name).ToList();
        }

        public List<LangTranslation> GetTranslationsForProperty(string objectUUID, string propertyName, string repository)
        {
            using var ctx = RepositoryDbContext.Create<LangTranslation>(repository);
            return ctx.Contents<LangTranslation>().AsNoTracking()
                .Where(it => it.ObjectUUID == objectUUID && it.PropertyName == propertyName).ToList();
        }

        /// <summary>The translated text (null when there is none).</summary>
        public string Translate(string objectUUID, string propertyName, string languageUUID, string repository)
            => GetTranslationsForProperty(objectUUID, propertyName, repository).FirstOrDefault(it => it.LanguageUUID == languageUUID)?.Value;
    }

    /// <summary>Saves uploaded files under the data folder's media folder and gives their (lower-case) addresses.</summary>
    public class FileService
    {
        protected virtual string Folder => "files";

        /// <summary>Saves the stream (from its start) as a new file; returns its address, e.g. "/media/files/report.pdf".</summary>
        public virtual async Task<string> SaveAsync(Stream stream, string fileName, object target = null)
        {
            var name = Path.GetFileName((fileName ?? "").Replace('\\', '/')).ToLowerInvariant();
            var ext = Path.GetExtension(name);
            var stem = StringHelper.ToUrlName(Path.GetFileNameWithoutExtension(name));
            if (string.IsNullOrEmpty(stem)) stem = "file";
            Check(ext);
            var folder = "media/" + Folder;
            var dir = Environment.Current.MapVirtualPath(folder);
            Directory.CreateDirectory(dir);
            var file = stem + ext;
            for (int i = 1; File.Exists(Path.Combine(dir, file)); i++) file = $"{stem}-{i}{ext}";
            if (stream.CanSeek) stream.Position = 0;
            using (var fs = File.Create(Path.Combine(dir, file))) await stream.CopyToAsync(fs);
            return "/" + folder + "/" + file;
        }

        /// <summary>Refuses a file by its extension (throws).</summary>
        protected virtual void Check(string extension)
        {
            if (extension is ".exe" or ".dll" or ".bat" or ".cmd" or ".sh" or ".cshtml" or ".config")
                throw new InvalidOperationException($"Files of type '{extension}' are not accepted.");
        }
    }

    /// <summary>Saves uploaded images (only image types) under <c>/media/images</c>.</summary>
    public class ImageService : FileService
    {
        private static readonly string[] imageTypes = { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".svg", ".bmp", ".ico", ".avif" };

        protected override string Folder => "images";

        protected override void Check(string extension)
        {
            if (!imageTypes.Contains(extension)) throw new InvalidOperationException($"'{extension}' is not an image type.");
        }
    }
}
