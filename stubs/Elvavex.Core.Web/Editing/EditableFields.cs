// Stand-in for the framework: the fields of an editable, their fluent definition API and the editable base class.
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Services.Editable;

namespace Elvavex.Web.Models
{
    /// <summary>The editor a field is edited with. ReadOnly and Hide are other names of None and Hidden.</summary>
    public enum EditFieldType
    {
        None = 0,
        ReadOnly = None,
        String,
        Password,
        Email,
        URL,
        Memo,
        TextArea,
        Html,
        HtmlText,
        YesNo,
        Int,
        Float,
        Date1,
        Date2,
        File,
        FixedList,
        Custom,
        Hidden,
        Hide = Hidden,
    }

    /// <summary>How a field shows in a list.</summary>
    public enum GridFieldType
    {
        Default,
        String,
        Html,
    }

    /// <summary>An item of a fixed list.</summary>
    public class EditableSelectItem
    {
        public string Title { get; set; }
        public object Value { get; set; }
        public bool Selected { get; set; }

        public EditableSelectItem() { }

        public EditableSelectItem(string title, object value, bool selected = false)
        {
            Title = title;
            Value = value;
            Selected = selected;
        }
    }

    /// <summary>One edited property of a target: how it is shown, edited, validated and read or written.</summary>
    public class EditableFieldInfo
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>Fields of one group are shown together (on one tab); empty is the general group.</summary>
        public string Group { get; set; }
        /// <summary>Not shown in the form at all.</summary>
        public bool Readonly { get; set; }
        public EditFieldType EditFieldType { get; set; } = EditFieldType.String;
        public GridFieldType GridFieldType { get; set; } = GridFieldType.Default;
        public bool AllowNull { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowFilter { get; set; } = false;
        public bool ShowInList { get; set; } = true;
        /// <summary>Control type of a Custom field (see [EditableControl] and ICustomEditableControl).</summary>
        public string CustomEditType { get; set; }
        /// <summary>Options of the field's editor.</summary>
        public object CustomEditParam { get; set; }
        /// <summary>Template of the shown value: "{Property}" parts are replaced by the target's values, "{0}" by the field value.</summary>
        public string DisplayTemplate { get; set; }
        public string GridTemplate { get; set; }
        public LambdaExpression PropertyExpression { get; set; }
        public Type PropertyType { get; set; }
        public List<IValidation> Validations { get; set; } = new();
        /// <summary>Buttons beside the editor: caption and what it does with the field and the target.</summary>
        public Dictionary<string, Func<EditableFieldInfo, object, Task>> Buttons { get; set; } = new();
        /// <summary>Items of a fixed list: (target, field, filter) to the items.</summary>
        public Func<object, EditableFieldInfo, object, IEnumerable<EditableSelectItem>> GetSelectItems { get; set; } = (t, f, s) => Enumerable.Empty<EditableSelectItem>();
        /// <summary>Reads the value of a field that is no property (e.g. an item of a dictionary).</summary>
        public Func<object, object> OnGetValue { get; set; }
        /// <summary>Writes the value of a field that is no property.</summary>
        public Action<object, object> OnSetValue { get; set; }

        public EditableFieldInfo() { }

        public EditableFieldInfo(string name, Type propertyType = null)
        {
            Name = name;
            Title = name;
            PropertyType = propertyType;
        }

        MemberExpression memberExpression()
        {
            Expression body = PropertyExpression?.Body;
            while (body is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked))
                body = u.Operand;
            return body as MemberExpression;
        }

        /// <summary>The object holding the property (for it => it.A.B the value of it.A) and the property.</summary>
        (object owner, MemberInfo member) resolve(object target)
        {
            if (target == null) return (null, null);
            var me = memberExpression();
            if (me != null && PropertyExpression.Parameters.Count == 1 && PropertyExpression.Parameters[0].Type.IsInstanceOfType(target))
            {
                object owner = target;
                if (me.Expression != PropertyExpression.Parameters[0])
                    owner = Expression.Lambda(me.Expression, PropertyExpression.Parameters).Compile().DynamicInvoke(target);
                return (owner, me.Member);
            }
            var pi = target.GetType().GetProperty(Name ?? "", BindingFlags.Public | BindingFlags.Instance);
            return (target, pi);
        }

        public object GetValue(object target)
        {
            if (OnGetValue != null) return target == null ? null : OnGetValue(target);
            var (owner, member) = resolve(target);
            if (owner == null) return null;
            switch (member)
            {
                case PropertyInfo pi: return pi.GetValue(owner);
                case FieldInfo fi: return fi.GetValue(owner);
            }
            if (owner is IDictionary<string, object> dict) return dict.TryGetValue(Name, out var v) ? v : null;
            return null;
        }

        public T GetValue<T>(object target)
        {
            var v = GetValue(target);
            return v == null ? default : (T)ConvertValue(v, typeof(T));
        }

        public void SetValue(object target, object value)
        {
            if (OnSetValue != null)
            {
                if (target != null) OnSetValue(target, value);
                return;
            }
            var (owner, member) = resolve(target);
            if (owner == null) return;
            switch (member)
            {
                case PropertyInfo pi when pi.CanWrite:
                    pi.SetValue(owner, ConvertValue(value, pi.PropertyType));
                    return;
                case FieldInfo fi:
                    fi.SetValue(owner, ConvertValue(value, fi.FieldType));
                    return;
            }
            if (owner is IDictionary<string, object> dict) dict[Name] = value;
        }

        /// <summary>The property as an expression over T returning object.</summary>
        public Expression<Func<T, object>> GetProperty<T>()
        {
            if (PropertyExpression is Expression<Func<T, object>> e) return e;
            var p = Expression.Parameter(typeof(T), "it");
            var prop = typeof(T).GetProperty(Name);
            if (prop == null) return null;
            return Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(p, prop), typeof(object)), p);
        }

        /// <summary>Formats the item with a template: a string with "{Property}" and "{0}" parts, or a Func of the item.</summary>
        public string FormatTemplate<T>(T item, object template)
        {
            switch (template)
            {
                case null: return GetValue(item)?.ToString();
                case Func<T, string> f: return f(item);
                case Delegate d: return d.DynamicInvoke(item)?.ToString();
            }
            var text = template.ToString();
            return Regex.Replace(text, @"\{([A-Za-z0-9_.]+)(?::([^}]*))?\}", m =>
            {
                object v = m.Groups[1].Value == "0" ? GetValue(item) : readPath(item, m.Groups[1].Value);
                if (v is IFormattable fv && m.Groups[2].Success) return fv.ToString(m.Groups[2].Value, CultureInfo.CurrentCulture);
                return v?.ToString() ?? "";
            });
        }

        static object readPath(object obj, string path)
        {
            foreach (var part in path.Split('.'))
            {
                if (obj == null) return null;
                obj = obj.GetType().GetProperty(part)?.GetValue(obj);
            }
            return obj;
        }

        // The fluent API to define a field.

        public EditableFieldInfo WithTitle(string title)
        {
            Title = title;
            return this;
        }

        public EditableFieldInfo WithDescription(string description)
        {
            Description = description;
            return this;
        }

        public EditableFieldInfo WithGroup(string group)
        {
            Group = group;
            return this;
        }

        public EditableFieldInfo WithDisplayTemplate(string template)
        {
            DisplayTemplate = template;
            return this;
        }

        public EditableFieldInfo WithReadonly(bool value = true)
        {
            Readonly = value;
            return this;
        }

        public EditableFieldInfo WithHideInList()
        {
            ShowInList = false;
            return this;
        }

        public EditableFieldInfo WithEditor(EditFieldType editor)
        {
            EditFieldType = editor;
            return this;
        }

        /// <summary>A custom editor: the control type and its options.</summary>
        public EditableFieldInfo WithEditor(string controlType, object controlParam = null)
        {
            EditFieldType = EditFieldType.Custom;
            CustomEditType = controlType;
            CustomEditParam = controlParam;
            return this;
        }

        /// <summary>A custom editor whose control type is the options type's name, with options set by the action.</summary>
        public EditableFieldInfo WithEditor<TOptions>(Action<TOptions> configure = null) where TOptions : new()
        {
            var opts = new TOptions();
            configure?.Invoke(opts);
            return WithEditor(typeof(TOptions).Name, opts);
        }

        /// <summary>A fixed list of items to choose from.</summary>
        public EditableFieldInfo WithSelectItems(Func<object, IEnumerable<EditableSelectItem>> items)
        {
            EditFieldType = EditFieldType.FixedList;
            GetSelectItems = (t, f, s) => items(t) ?? Enumerable.Empty<EditableSelectItem>();
            return this;
        }

        /// <summary>A fixed list of the values of an enum (labels from [Display] or [Description]).</summary>
        public EditableFieldInfo WithEnumItems<TEnum>() where TEnum : struct, System.Enum
        {
            var items = new EnumOptions<TEnum>().GetItems().Select(it => new EditableSelectItem(it.Value, System.Enum.ToObject(typeof(TEnum), it.Key))).ToList();
            return WithSelectItems(t => items);
        }

        public EditableFieldInfo WithLookupEditor(Func<LookupOptions> options)
            => WithEditor("Lookup", options());

        public EditableFieldInfo WithMultiLookupEditor(Func<LookupOptions> options)
            => WithEditor("MultiLookup", options());

        public EditableFieldInfo WithValidation(IValidation validation)
        {
            Validations.Add(validation);
            return this;
        }

        public EditableFieldInfo WithValidation(Func<EditableFieldInfo, object, object, Task<bool>> validation, string errorMessage)
            => WithValidation(new ValidationBase(validation, errorMessage));

        public EditableFieldInfo WithValidation(Func<EditableFieldInfo, object, object, bool> validation, string errorMessage)
            => WithValidation(new ValidationBase(validation, errorMessage));

        /// <summary>The value must be given; the field no longer allows null.</summary>
        public EditableFieldInfo WithNotNull(string errorMessage = null)
        {
            AllowNull = false;
            return WithValidation(new NotNullValidation(errorMessage ?? $"Pole '{Title}' musí být vyplněno."));
        }

        public EditableFieldInfo WithEmailValidation(string errorMessage = null)
            => WithValidation(new EmailValidation(errorMessage ?? "Zadaný e-mail není platný."));

        /// <summary>Converts a value to a type (nullable, enum, string, number, string arrays and lists).</summary>
        public static object ConvertValue(object value, Type type)
        {
            if (type == typeof(object)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || (value is string s0 && s0 == "" && target != typeof(string)))
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (target.IsEnum)
                return value is string es ? Enum.Parse(target, es, true) : Enum.ToObject(target, Convert.ToInt64(value));
            if (target == typeof(Guid)) return Guid.Parse(value.ToString());
            if (value is System.Collections.IEnumerable items && value is not string && (type.IsArray || type.IsGenericType))
            {
                var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (var it in items) list.Add(ConvertValue(it, itemType));
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(itemType, list.Count);
                    list.CopyTo(arr, 0);
                    return arr;
                }
                return type.IsAssignableFrom(list.GetType()) ? list : Activator.CreateInstance(type, list);
            }
            return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>Creates the fields of an editable from property expressions.</summary>
    public static class EditableFieldFactory
    {
        static EditableFieldInfo createField(LambdaExpression property, string name, Type type)
            => new EditableFieldInfo(name, type) { PropertyExpression = property };

        static (string name, Type type) member(LambdaExpression property)
        {
            Expression body = property.Body;
            while (body is UnaryExpression u) body = u.Operand;
            if (body is MemberExpression me)
                return (me.Member.Name, me.Member is PropertyInfo pi ? pi.PropertyType : (me.Member as FieldInfo)?.FieldType);
            throw new ArgumentException("The field expression must name a property: " + property);
        }

        static EditFieldType defaultEditor(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(bool)) return EditFieldType.YesNo;
            if (t == typeof(int) || t == typeof(long) || t == typeof(short)) return EditFieldType.Int;
            if (t == typeof(decimal) || t == typeof(double) || t == typeof(float)) return EditFieldType.Float;
            if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) return EditFieldType.Date1;
            if (t == typeof(string)) return EditFieldType.String;
            return EditFieldType.None;
        }

        /// <summary>A field for a property of the target; its editor follows the property type.</summary>
        public static EditableFieldInfo Field<T>(Expression<Func<T, object>> property)
        {
            var (name, type) = member(property);
            var f = createField(property, name, type);
            f.EditFieldType = defaultEditor(type);
            f.AllowNull = type == null || !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            return f;
        }

        /// <summary>A field of a content property, shown in the given group.</summary>
        public static EditableFieldInfo ContentField<T>(Expression<Func<T, object>> property, string group = null)
        {
            var f = Field(property);
            f.Group = group;
            return f;
        }
    }

    /// <summary>Base of an editable: override GetFields (and GetOptions for titles and behaviour).</summary>
    public abstract class EditableBase<T> : IEditable<T>
    {
        public virtual Type TargetType => typeof(T);

        public abstract IEnumerable<EditableFieldInfo> GetFields(EditableContext context);

        /// <summary>A field for a property of the target; its editor follows the property type.</summary>
        public EditableFieldInfo Field(Expression<Func<T, object>> property) => EditableFieldFactory.Field(property);

        /// <summary>A field of a content property, shown in the given group.</summary>
        public EditableFieldInfo ContentField(Expression<Func<T, object>> property, string group = null) => EditableFieldFactory.ContentField(property, group);

        public virtual IEnumerable<EditableFieldInfo> ListFields(EditableContext context)
            => GetFields(context).Where(it => it.ShowInList && !it.Readonly
                && it.EditFieldType != EditFieldType.Hidden && it.EditFieldType != EditFieldType.Password);

        public virtual EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit " + typeof(T).Name, CreateTitle = "Nový " + typeof(T).Name };

        /// <summary>A create dialog never autosaves: its target is stored once, by the create step.</summary>
        EditableOptions IEditable.GetOptions(EditableContext context)
        {
            var options = GetOptions(context);
            if (context?.ForCreate == true) options.AllowAutosave = false;
            return options;
        }

        public virtual IEnumerable<IEditableAction> GetCustomActions(EditableContext context) => Enumerable.Empty<IEditableAction>();

        public virtual object CreateNew(EditableContext context) => Activator.CreateInstance(typeof(T));

        public virtual void RefreshTarget(EditableContext context) { }

        public virtual Task<bool> OnEventAsync(EditableEventType eventType, EditableContext context) => Task.FromResult(true);
    }
}

namespace Elvavex.Web.Services.Editable
{
    using Elvavex.Web.Models;

    /// <summary>Fields of any editable of T.</summary>
    public static class EditableExtensions
    {
        public static EditableFieldInfo Field<T>(this IEditable<T> editable, Expression<Func<T, object>> property) => EditableFieldFactory.Field(property);

        public static EditableFieldInfo ContentField<T>(this IEditable<T> editable, Expression<Func<T, object>> property, string group = null)
            => EditableFieldFactory.ContentField(property, group);
    }
}
