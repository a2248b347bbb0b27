// Stand-in for the framework: plain helpers (reflection, strings, JSON, collections, logging, async, exceptions, expressions, EF Core).
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Elvavex.Helpers
{
    public static class ReflectionHelper
    {
        /// <summary>The property an expression such as <c>it => it.Name</c> reads (null when it reads none).</summary>
        public static PropertyInfo GetPropertyInfo(LambdaExpression expression) => GetMemberExpression(expression)?.Member as PropertyInfo;

        public static string GetPropertyName<T, TValue>(Expression<Func<T, TValue>> expression) => GetMemberExpression(expression)?.Member.Name;

        /// <summary>The member access of a lambda or of an expression body (conversions removed).</summary>
        public static MemberExpression GetMemberExpression(Expression expression)
        {
            if (expression is LambdaExpression lambda) expression = lambda.Body;
            while (expression is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked || u.NodeType == ExpressionType.TypeAs))
                expression = u.Operand;
            return expression as MemberExpression;
        }

        /// <summary>
        /// A typed getter <c>T => TValue</c> for a member access (a lambda or its body) over T or a base of T;
        /// null when the member chain is not rooted in such a parameter, or has another type and
        /// <paramref name="convert"/> is false.
        /// </summary>
        public static Expression<Func<T, TValue>> GetFuncMemberExpression<T, TValue>(Expression expression, bool convert)
        {
            var member = GetMemberExpression(expression);
            if (member == null) return null;
            Expression e = member;
            while (e is MemberExpression me) e = me.Expression;
            while (e is UnaryExpression u && u.NodeType == ExpressionType.Convert) e = u.Operand;
            if (e is not ParameterExpression oldParam || !oldParam.Type.IsAssignableFrom(typeof(T))) return null;
            var param = Expression.Parameter(typeof(T), oldParam.Name);
            Expression body = new ParameterReplacer(oldParam, param).Visit(member);
            if (body.Type != typeof(TValue))
            {
                if (!convert) return null;
                body = Expression.Convert(body, typeof(TValue));
            }
            return Expression.Lambda<Func<T, TValue>>(body, param);
        }

        /// <summary>Retypes the parameter of <c>TFrom => object</c> to <typeparamref name="TTo"/>.</summary>
        public static LambdaExpression ChangeParamType<TFrom, TTo>(Expression<Func<TFrom, object>> expression)
        {
            var param = Expression.Parameter(typeof(TTo), expression.Parameters[0].Name);
            Expression replacement = typeof(TFrom).IsAssignableFrom(typeof(TTo)) ? param : Expression.Convert(param, typeof(TFrom));
            var body = new ParameterReplacer(expression.Parameters[0], replacement).Visit(expression.Body);
            return Expression.Lambda<Func<TTo, object>>(body, param);
        }

        /// <summary>The value the expression reads from the item (a member path is read by reflection, anything else is compiled); default when a link of the path is null.</summary>
        public static TValue GetPropertyValue<T, TValue>(Expression<Func<T, TValue>> property, T item)
        {
            if (property == null || item == null) return default;
            var path = new List<MemberInfo>();
            Expression e = property.Body;
            while (e is UnaryExpression u && u.NodeType == ExpressionType.Convert) e = u.Operand;
            while (e is MemberExpression me) { path.Insert(0, me.Member); e = me.Expression; }
            while (e is UnaryExpression u2 && u2.NodeType == ExpressionType.Convert) e = u2.Operand;
            if (e == property.Parameters[0] && path.Count > 0)
            {
                object current = item;
                foreach (var m in path)
                {
                    if (current == null) return default;
                    current = m is PropertyInfo pi ? pi.GetValue(current) : ((FieldInfo)m).GetValue(current);
                }
                return current == null ? default : (TValue)current;
            }
            try { return property.Compile()(item); }
            catch (NullReferenceException) { return default; }
        }

        /// <summary>The value of a property (a dotted path is followed) of an object.</summary>
        public static TValue GetPropertyValue<T, TValue>(T item, string propertyName) => (TValue)getValue(item, propertyName);

        public static T GetPropertyValue<T>(object item, string propertyName)
        {
            var v = getValue(item, propertyName);
            return v == null ? default : (T)ChangeType(v, typeof(T));
        }

        public static void SetPropertyValue<T, TValue>(T item, string propertyName, TValue value) => SetPropertyValue((object)item, propertyName, (object)value);

        public static void SetPropertyValue(object item, string propertyName, object value)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            var parts = propertyName.Split('.');
            object target = item;
            for (int i = 0; i < parts.Length - 1; i++) target = getValue(target, parts[i]) ?? throw new NullReferenceException($"{parts[i]} is null.");
            var prop = target.GetType().GetProperty(parts[^1], BindingFlags.Public | BindingFlags.Instance)
                       ?? throw new MissingMemberException(target.GetType().Name, parts[^1]);
            prop.SetValue(target, ChangeType(value, prop.PropertyType));
        }

        private static object getValue(object item, string propertyName)
        {
            object current = item;
            foreach (var part in (propertyName ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                if (current == null) return null;
                var prop = current.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (prop != null) { current = prop.GetValue(current); continue; }
                var field = current.GetType().GetField(part, BindingFlags.Public | BindingFlags.Instance)
                            ?? throw new MissingMemberException(current.GetType().Name, part);
                current = field.GetValue(current);
            }
            return current;
        }

        /// <summary>Converts a value to a type (enums, nullables, strings, JSON values, convertibles).</summary>
        public static object ChangeType(object value, Type type)
        {
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is JsonElement json) return json.Deserialize(type);
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is string s)
            {
                if (string.IsNullOrEmpty(s) && target != type) return null;
                if (target.IsEnum) return Enum.Parse(target, s, true);
                if (target == typeof(Guid)) return Guid.Parse(s);
                if (target == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
                if (target == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            }
            if (target.IsEnum) return Enum.ToObject(target, value);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>Extension form: <c>value.ChangeType&lt;T, TIn&gt;(default)</c>.</summary>
        public static T ChangeType<T, TIn>(this TIn value, object defaultValue)
            => value == null ? (T)defaultValue : (T)ChangeType(value, typeof(T));

        /// <summary>A type by its full (or assembly-qualified) name, searched in every loaded assembly.</summary>
        public static Type FindType(string name, bool throwOnError = false)
        {
            var type = Type.GetType(name, false);
            if (type == null)
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = asm.GetType(name, false);
                    if (type != null) break;
                }
            if (type == null && throwOnError) throw new TypeLoadException($"Type '{name}' was not found.");
            return type;
        }

        /// <summary>Copies the public properties and fields that both objects have (by name and assignable type).</summary>
        public static void ClonePropertiesAndFields(object source, object target, Func<MemberInfo, bool> filter = null)
        {
            if (source == null || target == null) return;
            var targetType = target.GetType();
            foreach (var prop in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(it => it.CanRead && it.GetIndexParameters().Length == 0))
            {
                if (filter != null && !filter(prop)) continue;
                var tp = targetType.GetProperty(prop.Name, BindingFlags.Public | BindingFlags.Instance);
                if (tp != null && tp.CanWrite && tp.PropertyType.IsAssignableFrom(prop.PropertyType)) tp.SetValue(target, prop.GetValue(source));
            }
            foreach (var field in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (filter != null && !filter(field)) continue;
                var tf = targetType.GetField(field.Name, BindingFlags.Public | BindingFlags.Instance);
                if (tf != null && !tf.IsInitOnly && tf.FieldType.IsAssignableFrom(field.FieldType)) tf.SetValue(target, field.GetValue(source));
            }
        }

        /// <summary>Calls a generic method (public or not, by name) with the given type arguments; changed arguments are given back.</summary>
        public static object InvokeGeneric(Type type, object target, Type[] typeArguments, string methodName, ref object[] args)
        {
            var count = args?.Length ?? 0;
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(it => it.Name == methodName && it.IsGenericMethodDefinition
                                      && it.GetGenericArguments().Length == typeArguments.Length && it.GetParameters().Length == count)
                ?? throw new MissingMethodException(type.Name, methodName);
            var callArgs = args ?? Array.Empty<object>();
            var result = method.MakeGenericMethod(typeArguments).Invoke(method.IsStatic ? null : target, callArgs);
            args = callArgs;
            return result;
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly Expression to;
            public ParameterReplacer(ParameterExpression from, Expression to) { this.from = from; this.to = to; }
            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;

            protected override Expression VisitUnary(UnaryExpression node)
            {
                // (Base)it over a parameter of the derived type is just the parameter.
                if (node.NodeType == ExpressionType.Convert && node.Operand == from && node.Type.IsAssignableFrom(to.Type) && !node.Type.IsValueType)
                    return to.Type == node.Type ? to : Expression.Convert(to, node.Type);
                return base.VisitUnary(node);
            }
        }
    }

    public static class StringHelper
    {
        /// <summary>A CSS class form of a text: letters without diacritics, digits, '-' and '_' ("Hlavní text" gives "Hlavni-text").</summary>
        public static string FormatAsClassname(this string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var s = Regex.Replace(RemoveDiacritics(text), "[^A-Za-z0-9_-]+", "-").Trim('-');
            return s.Length > 0 && char.IsDigit(s[0]) ? "_" + s : s;
        }

        /// <summary>A lower-case address form of a text ("Nová stránka" gives "nova-stranka").</summary>
        public static string ToUrlName(this string text)
            => string.IsNullOrEmpty(text) ? "" : Regex.Replace(RemoveDiacritics(text).ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');

        public static string RemoveDiacritics(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var sb = new StringBuilder();
            foreach (var c in text.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>The text of an HTML fragment: tags removed, entities decoded, white space joined.</summary>
        public static string RemoveHtml(this string html)
        {
            if (string.IsNullOrEmpty(html)) return html;
            var text = Regex.Replace(html, "<[^>]*>", " ");
            return Regex.Replace(System.Net.WebUtility.HtmlDecode(text), @"\s+", " ").Trim();
        }

        /// <summary>Replaces "{Name}" with the value of the parameter object's property (or dictionary entry) Name.</summary>
        public static string FormatWith(this string format, object parameters)
        {
            if (string.IsNullOrEmpty(format) || parameters == null) return format;
            IDictionary<string, object> values = parameters as IDictionary<string, object>
                ?? parameters.GetType().GetProperties().ToDictionary(it => it.Name, it => it.GetValue(parameters));
            return Regex.Replace(format, @"\{(\w+)(?::([^}]*))?\}", m =>
            {
                if (!values.TryGetValue(m.Groups[1].Value, out var v)) return m.Value;
                return m.Groups[2].Success && v is IFormattable f ? f.ToString(m.Groups[2].Value, CultureInfo.CurrentCulture) : v?.ToString() ?? "";
            });
        }
    }

    public static class JsonHelper
    {
        public const string TypeProperty = "$type";

        /// <summary>JSON with the object's type name in "$type", for <see cref="DeserializeDerived{T}"/>.</summary>
        public static string SerializeDerived(object value)
        {
            if (value == null) return null;
            var node = JsonSerializer.SerializeToNode(value, value.GetType()) as JsonObject ?? throw new ArgumentException("Only objects can be written with their type.");
            node[TypeProperty] = value.GetType().FullName;
            return node.ToJsonString();
        }

        /// <summary>Reads JSON into the type named by its "$type" (which must be a <typeparamref name="T"/>), else into T.</summary>
        public static T DeserializeDerived<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            var node = JsonNode.Parse(json) as JsonObject;
            var type = typeof(T);
            if (node != null && node[TypeProperty] is JsonValue tv)
            {
                var named = ReflectionHelper.FindType(tv.GetValue<string>(), true);
                if (!typeof(T).IsAssignableFrom(named)) throw new InvalidCastException($"{named} is not a {typeof(T)}.");
                type = named;
                node.Remove(TypeProperty);
            }
            return (T)(node ?? JsonNode.Parse(json)).Deserialize(type, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
    }

    public static class CollectionHelpers
    {
        /// <summary>Removes and returns the last item (default when empty).</summary>
        public static T Pop<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0) return default;
            var item = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return item;
        }

        /// <summary>The value under the key converted to <typeparamref name="T"/>, or <paramref name="defaultValue"/> when missing.</summary>
        public static T GetValue<TKey, TValue, T>(this IDictionary<TKey, TValue> dictionary, TKey key, T defaultValue)
        {
            if (dictionary == null || key == null || !dictionary.TryGetValue(key, out var value) || value == null) return defaultValue;
            return value is T typed ? typed : (T)ReflectionHelper.ChangeType(value, typeof(T));
        }

        public static void SetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) => dictionary[key] = value;

        public static string Join<T>(this IEnumerable<T> items, string separator, bool skipEmpty = false)
        {
            if (items == null) return "";
            var texts = items.Select(it => it?.ToString());
            if (skipEmpty) texts = texts.Where(it => !string.IsNullOrEmpty(it));
            return string.Join(separator, texts);
        }
    }

    public static class ObjectHelper
    {
        /// <summary>A shallow copy of the object.</summary>
        public static T Clone<T>(this T item) where T : class
        {
            if (item == null) return null;
            var method = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return (T)method.Invoke(item, null);
        }
    }

    public static class LogHelper
    {
        public static void LogException<T>(Exception ex, string message = null)
        {
            var logger = Environment.GetService<ILoggerFactory>()?.CreateLogger<T>();
            if (logger != null) logger.LogError(ex, message ?? ex?.Message);
            else Console.Error.WriteLine($"{typeof(T).Name}: {message ?? ex?.Message}{System.Environment.NewLine}{ex}");
        }

        public static void LogInfo<T>(string message)
        {
            var logger = Environment.GetService<ILoggerFactory>()?.CreateLogger<T>();
            if (logger != null) logger.LogInformation(message);
            else Console.WriteLine($"{typeof(T).Name}: {message}");
        }
    }

    public static class AsyncHelper
    {
        /// <summary>Waits for the task off the caller's synchronization context and returns its result.</summary>
        public static T AsyncResult<T>(this Task<T> task) => Task.Run(() => task).GetAwaiter().GetResult();

        public static void AsyncResult(this Task task) => Task.Run(() => task).GetAwaiter().GetResult();
    }

    public static class ExceptionHelpers
    {
        /// <summary>The messages of the exception and its inner exceptions, with the stack trace when asked.</summary>
        public static string GetDetailedInfo(Exception ex, bool withStackTrace = false)
        {
            if (ex == null) return "";
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                sb.Append(e.GetType().Name).Append(": ").AppendLine(e.Message);
                if (e is AggregateException agg && agg.InnerExceptions.Count > 1)
                    foreach (var inner in agg.InnerExceptions.Skip(1)) sb.Append(inner.GetType().Name).Append(": ").AppendLine(inner.Message);
            }
            if (withStackTrace && ex.StackTrace != null) sb.AppendLine().AppendLine(ex.StackTrace);
            return sb.ToString();
        }
    }

    public enum ExpressionBooleanOperation
    {
        AndAlso,
        OrElse
    }

    public static class ExpressionsHelper
    {
        /// <summary>Joins two conditions over the same type into one (the second's parameter is replaced by the first's).</summary>
        public static Expression<Func<T, bool>> AddBooleanExpression<T>(Expression<Func<T, bool>> first, Expression<Func<T, bool>> second, ExpressionBooleanOperation operation)
        {
            if (first == null) return second;
            if (second == null) return first;
            var param = first.Parameters[0];
            var right = new Replacer(second.Parameters[0], param).Visit(second.Body);
            var body = operation == ExpressionBooleanOperation.AndAlso ? Expression.AndAlso(first.Body, right) : Expression.OrElse(first.Body, right);
            return Expression.Lambda<Func<T, bool>>(body, param);
        }

        private class Replacer : ExpressionVisitor
        {
            private readonly ParameterExpression from, to;
            public Replacer(ParameterExpression from, ParameterExpression to) { this.from = from; this.to = to; }
            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;
        }
    }

    public static class EfCoreHelper
    {
        private static readonly MethodInfo likeMethod = typeof(DbFunctionsExtensions).GetMethod(nameof(DbFunctionsExtensions.Like), new[] { typeof(DbFunctions), typeof(string), typeof(string) });

        /// <summary>A condition <c>EF.Functions.Like(property, pattern)</c> (on lower-case text when the comparison ignores case).</summary>
        public static Expression<Func<T, bool>> EFLikeExpression<T>(Expression<Func<T, object>> property, string pattern, StringComparison comparison = StringComparison.Ordinal)
        {
            var param = property.Parameters[0];
            Expression value = property.Body;
            while (value is UnaryExpression u && u.NodeType == ExpressionType.Convert) value = u.Operand;
            if (value.Type != typeof(string)) value = Expression.Call(value, typeof(object).GetMethod(nameof(ToString)));
            Expression patternExpr = Expression.Constant(pattern);
            bool ignoreCase = comparison == StringComparison.OrdinalIgnoreCase || comparison == StringComparison.CurrentCultureIgnoreCase || comparison == StringComparison.InvariantCultureIgnoreCase;
            if (ignoreCase)
            {
                value = Expression.Call(value, typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes));
                patternExpr = Expression.Constant(pattern?.ToLower());
            }
            var call = Expression.Call(likeMethod, Expression.Constant(EF.Functions), value, patternExpr);
            return Expression.Lambda<Func<T, bool>>(call, param);
        }

        /// <summary>True for the types stored in one column (numbers, text, dates, enums, ...).</summary>
        public static bool IsScalar(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset)
                   || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(byte[]) || t == typeof(DateOnly) || t == typeof(TimeOnly);
        }
    }
}

namespace Elvavex.Web.Helpers
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.WebUtilities;

    public static class UrlHelper
    {
        /// <summary>A query parameter of the current address, converted to <typeparamref name="T"/> (default when missing).</summary>
        public static T GetParam<T>(NavigationManager navigation, string name)
        {
            var uri = navigation.ToAbsoluteUri(navigation.Uri);
            var query = QueryHelpers.ParseQuery(uri.Query);
            if (!query.TryGetValue(name, out var values) || values.Count == 0) return default;
            return (T)Elvavex.Helpers.ReflectionHelper.ChangeType(values[0], typeof(T));
        }
    }

    public static class ExceptionHelper
    {
        /// <summary>Runs the action; an exception is logged and, when <paramref name="showException"/>, shown in a dialog. False when it failed.</summary>
        public static async Task<bool> RunWithTry(Elvavex.Web.IModalService modalService, Func<Task> action, bool showException = true)
        {
            try
            {
                await action();
                return true;
            }
            catch (Exception ex)
            {
                if (showException && modalService != null) await modalService.ShowExceptionAsync(ex);
                else Elvavex.Helpers.LogHelper.LogException<Elvavex.Web.IModalService>(ex);
                return false;
            }
        }
    }

    public static class ComponentHelper
    {
        /// <summary>A text given as HTML, decoded for use as a value (the renderer encodes it once when writing).</summary>
        public static string HtmlRaw(ComponentBase component, string html) => System.Net.WebUtility.HtmlDecode(html ?? "");
    }
}
