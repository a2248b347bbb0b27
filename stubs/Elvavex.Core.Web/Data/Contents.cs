// Stand-in for the framework: content (ContentBase) kept in one EF Core SQLite database per repository, with its repositories and schemas.
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Text.Json.Serialization;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Elvavex.Contents
{
    /// <summary>Base of content: one row of its type's table in a repository database.</summary>
    public abstract class ContentBase : IPersistable
    {
        [Key]
        public string UUID { get; set; }

        public DateTime UtcCreationDate { get; set; } = DateTime.UtcNow;

        /// <summary>The repository the content lives in.</summary>
        [NotMapped]
        public string Repository { get; set; } = "base";

        [NotMapped, JsonIgnore]
        public bool IsDummy { get; internal set; } = true;

        /// <summary>Name of the content's schema (its type name).</summary>
        [NotMapped]
        public virtual string SchemaName => GetType().Name;

        /// <summary>A new content of the type (null when <typeparamref name="T"/> is no content type with a parameterless constructor).</summary>
        public static T Create<T>()
        {
            var type = typeof(T);
            if (!typeof(ContentBase).IsAssignableFrom(type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return default;
            var content = (ContentBase)Activator.CreateInstance(type);
            content.UUID = Guid.NewGuid().ToString("N");
            return (T)(object)content;
        }

        /// <summary>The value of a property of the content (a dotted path is followed), or <paramref name="defaultValue"/> when it is null.</summary>
        public T GetValue<T>(string propertyName, T defaultValue = default)
        {
            var value = ReflectionHelper.GetPropertyValue<object>(this, propertyName);
            return value == null ? defaultValue : (T)ReflectionHelper.ChangeType(value, typeof(T));
        }

        public void SetValue<T>(string propertyName, T value) => ReflectionHelper.SetPropertyValue((object)this, propertyName, (object)value);

        internal void MarkStored(string repository)
        {
            IsDummy = false;
            Repository = repository;
        }
    }

    /// <summary>A content repository: a named SQLite database in the data folder.</summary>
    public class Repository : PersistableBase
    {
        public Repository() { }

        public Repository(string name) => Name = name;

        public string Name { get; set; }
        public string Title { get; set; }

        [JsonIgnore]
        public override string UUID { get => Name; set => Name = value; }

        [JsonIgnore]
        public string DatabasePath => RepositoryDbContext.DatabasePath(Name);

        public override string ToString() => Name;
    }

    /// <summary>A content type known to a repository (written by <see cref="RepositoryService.CheckSchema{T}"/>).</summary>
    public class Schema : PersistableBase
    {
        public Schema() { }

        public Schema(Repository repository, string name)
        {
            RepositoryName = repository?.Name;
            Name = name;
        }

        public string RepositoryName { get; set; }
        public string Name { get; set; }

        /// <summary>Full name of the content type.</summary>
        public string ClrType { get; set; }

        public string TableName { get; set; }

        [JsonIgnore]
        public override string UUID
        {
            get => $"{RepositoryName}.{Name}";
            set
            {
                var i = value?.IndexOf('.') ?? -1;
                if (i < 0) Name = value;
                else { RepositoryName = value.Substring(0, i); Name = value.Substring(i + 1); }
            }
        }
    }

    /// <summary>
    /// The database of one repository. Its model holds every content type registered so far
    /// (<see cref="RegisterType"/>), each in its own table named after the type.
    /// </summary>
    public class RepositoryDbContext : DbContext
    {
        private static readonly ConcurrentDictionary<Type, bool> types = new();
        private static readonly ContentMaterializer materializer = new();
        private readonly Type[] modelTypes;
        internal readonly string ModelKey;

        public RepositoryDbContext(string repositoryName)
        {
            RepositoryName = string.IsNullOrEmpty(repositoryName) ? "base" : repositoryName;
            modelTypes = types.Keys.OrderBy(it => it.FullName, StringComparer.Ordinal).ToArray();
            ModelKey = string.Join("|", modelTypes.Select(it => it.AssemblyQualifiedName));
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath(RepositoryName)));
        }

        public string RepositoryName { get; }

        public static RepositoryDbContext Create(string repositoryName) => new(repositoryName);

        /// <summary>A context whose model holds <typeparamref name="T"/>, with its table checked.</summary>
        public static RepositoryDbContext Create<T>(string repositoryName) where T : ContentBase
        {
            RepositoryService.EnsureTable(typeof(T), repositoryName);
            return new RepositoryDbContext(repositoryName);
        }

        public static string DatabasePath(string repositoryName)
            => Path.Combine(Environment.Current.CmsDataPhysicalPath, "repositories", PersistableHelper.SafeName(repositoryName ?? "base") + ".db");

        /// <summary>Adds a content type to the model of the contexts created from now on.</summary>
        public static bool RegisterType(Type type)
        {
            if (!typeof(ContentBase).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException($"{type} is not a content type.");
            return types.TryAdd(type, true);
        }

        /// <summary>The mapped type for <paramref name="type"/> (null when it is not in the model).</summary>
        public Type GetEntityType(Type type) => Model.FindEntityType(type)?.ClrType;

        /// <summary>The content of one type, as a query.</summary>
        public IQueryable<T> Contents<T>() where T : ContentBase => Set<T>();

        /// <summary>The content of a type given at run time.</summary>
        public IQueryable<ContentBase> Contents(Type type)
            => (IQueryable<ContentBase>)typeof(DbContext).GetMethod(nameof(Set), Type.EmptyTypes).MakeGenericMethod(type).Invoke(this, null);

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + DatabasePath(RepositoryName))
                .AddInterceptors(materializer)
                .ReplaceService<IModelCacheKeyFactory, RepositoryModelCacheKeyFactory>();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var type in modelTypes)
            {
                var entity = modelBuilder.Entity(type);
                entity.HasBaseType((Type)null);
                entity.ToTable(type.Name);
                entity.HasKey(nameof(ContentBase.UUID));
                foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (prop.GetCustomAttribute<NotMappedAttribute>() != null || !prop.CanWrite || prop.GetIndexParameters().Length > 0) continue;
                    if (!EfCoreHelper.IsScalar(prop.PropertyType)) entity.Ignore(prop.Name);
                }
            }
        }

        private class RepositoryModelCacheKeyFactory : IModelCacheKeyFactory
        {
            public object Create(DbContext context, bool designTime)
                => (context.GetType(), (context as RepositoryDbContext)?.ModelKey, designTime);
        }

        private class ContentMaterializer : IMaterializationInterceptor
        {
            public object InitializedInstance(MaterializationInterceptionData materializationData, object entity)
            {
                if (entity is ContentBase content && materializationData.Context is RepositoryDbContext ctx) content.MarkStored(ctx.RepositoryName);
                return entity;
            }
        }
    }

    /// <summary>Repository work: tables for content types and the reading and writing of content.</summary>
    public class RepositoryService
    {
        private static readonly ConcurrentDictionary<(string, Type), bool> checkedTables = new();

        /// <summary>Makes sure the repository has the table of <typeparamref name="T"/> (and its schema record when <paramref name="create"/>).</summary>
        public void CheckSchema<T>(string repositoryName, bool create = true) where T : ContentBase
        {
            EnsureTable(typeof(T), repositoryName);
            if (!create) return;
            var repository = new Repository(repositoryName ?? "base");
            if (repository.AsActual(false) == null) repository.Save();
            var schema = new Schema(repository, typeof(T).Name);
            if (schema.AsActual(false) == null)
            {
                schema.ClrType = typeof(T).FullName;
                schema.TableName = typeof(T).Name;
                schema.Save();
            }
        }

        public void CheckSchema(Type type, string repositoryName) => EnsureTable(type, repositoryName);

        /// <summary>Creates the type's table (and any missing column) in the repository database.</summary>
        public static void EnsureTable(Type type, string repositoryName)
        {
            repositoryName = string.IsNullOrEmpty(repositoryName) ? "base" : repositoryName;
            bool added = RepositoryDbContext.RegisterType(type);
            if (!added && checkedTables.ContainsKey((repositoryName, type))) return;
            lock (checkedTables)
            {
                using var ctx = RepositoryDbContext.Create(repositoryName);
                var script = ctx.Database.GenerateCreateScript()
                    .Replace("CREATE TABLE \"", "CREATE TABLE IF NOT EXISTS \"")
                    .Replace("CREATE INDEX \"", "CREATE INDEX IF NOT EXISTS \"")
                    .Replace("CREATE UNIQUE INDEX \"", "CREATE UNIQUE INDEX IF NOT EXISTS \"");
                var conn = ctx.Database.GetDbConnection();
                conn.Open();
                try
                {
                    execute(conn, script);
                    foreach (var entity in ctx.Model.GetEntityTypes())
                    {
                        var table = entity.GetTableName();
                        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = $"PRAGMA table_info(\"{table}\")";
                            using var reader = cmd.ExecuteReader();
                            while (reader.Read()) existing.Add(reader.GetString(1));
                        }
                        foreach (var prop in entity.GetProperties().Where(it => !existing.Contains(it.GetColumnName())))
                            execute(conn, $"ALTER TABLE \"{table}\" ADD COLUMN \"{prop.GetColumnName()}\" {prop.GetColumnType()}");
                    }
                }
                finally { conn.Close(); }
                foreach (var t in ctx.Model.GetEntityTypes()) checkedTables[(repositoryName, t.ClrType)] = true;
            }
        }

        private static void execute(System.Data.Common.DbConnection conn, string sql)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        /// <summary>Content matching the query dummy: all of its type for UUID "*", else the one with its UUID.</summary>
        public static IEnumerable<T> AllContent<T>(T query) where T : IPersistable
        {
            var content = query as ContentBase ?? throw new ArgumentException("Not a content.");
            var type = query.GetType();
            EnsureTable(type, content.Repository);
            using var ctx = RepositoryDbContext.Create(content.Repository);
            var q = ctx.Contents(type).AsNoTracking();
            if (!string.IsNullOrEmpty(query.UUID) && query.UUID != "*") q = q.Where(it => it.UUID == query.UUID);
            return q.ToList().Cast<T>().ToList();
        }

        public static void AddContent(ContentBase content)
        {
            EnsureTable(content.GetType(), content.Repository);
            if (string.IsNullOrEmpty(content.UUID)) content.UUID = Guid.NewGuid().ToString("N");
            using var ctx = RepositoryDbContext.Create(content.Repository);
            ctx.Add((object)content);
            ctx.SaveChanges();
            content.MarkStored(ctx.RepositoryName);
        }

        /// <summary>Updates the content, or adds it when it is not stored yet.</summary>
        public static void SaveContent(ContentBase content)
        {
            if (string.IsNullOrEmpty(content.UUID) || !exists(content)) { AddContent(content); return; }
            using var ctx = RepositoryDbContext.Create(content.Repository);
            ctx.Update((object)content);
            ctx.SaveChanges();
            content.MarkStored(ctx.RepositoryName);
        }

        public static void RemoveContent(ContentBase content)
        {
            if (string.IsNullOrEmpty(content.UUID) || !exists(content)) return;
            using var ctx = RepositoryDbContext.Create(content.Repository);
            ctx.Remove((object)content);
            ctx.SaveChanges();
        }

        private static bool exists(ContentBase content)
        {
            EnsureTable(content.GetType(), content.Repository);
            using var ctx = RepositoryDbContext.Create(content.Repository);
            var uuid = content.UUID;
            return ctx.Contents(content.GetType()).AsNoTracking().Any(it => it.UUID == uuid);
        }
    }
}
