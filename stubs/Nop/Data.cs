// Stand-in for nopCommerce's Nop.Data: one SQLite database reached through linq2db, tables made
// by FluentMigrator, entity events published to the consumers.
using System.Data;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Core.Events;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task InsertAsync(IList<TEntity> entities, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true);
    }

    public interface INopDataProvider
    {
        DataConnection Connection { get; }
        Task<int> ExecuteNonQueryAsync(string sql, params DataParameter[] dataParameters);
        Task<IList<T>> QueryAsync<T>(string sql, params DataParameter[] dataParameters);
    }

    /// <summary>
    /// The host's SQLite database; one connection for each scope
    /// </summary>
    public class SqliteNopDataProvider : INopDataProvider, IDisposable
    {
        private static readonly MappingSchema _mappingSchema = new();
        private static readonly HashSet<Type> _mapped = [];
        private DataConnection _connection;

        public SqliteNopDataProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        /// <summary>
        /// One connection is opened lazily and reused until Dispose, whereas nopCommerce opens a
        /// fresh connection for each operation.
        /// </summary>
        public DataConnection Connection => _connection ??= new DataConnection(new DataOptions()
            .UseSQLite(ConnectionString, SQLiteProvider.Microsoft).UseMappingSchema(_mappingSchema));

        /// <summary>
        /// Maps the entities of the given assemblies to their tables
        /// </summary>
        public static void MapEntities(IEnumerable<Assembly> assemblies)
        {
            lock (_mapped)
            {
                var builder = new FluentMappingBuilder(_mappingSchema);
                var map = typeof(SqliteNopDataProvider).GetMethod(nameof(Map), BindingFlags.NonPublic | BindingFlags.Static);
                foreach (var type in assemblies.SelectMany(a => a.GetTypes())
                    .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(BaseEntity)) && _mapped.Add(t)))
                    map.MakeGenericMethod(type).Invoke(null, [builder]);
                builder.Build();
            }
        }

        private static void Map<T>(FluentMappingBuilder builder) where T : BaseEntity
        {
            // Only the table name passes through NameCompatibilityManager. Columns keep their
            // property names, while nopCommerce also maps column names, so a column renamed by
            // GetColumnName in a migration is not renamed in this mapping.
            builder.Entity<T>().HasTableName(NameCompatibilityManager.GetTableName(typeof(T)))
                .HasPrimaryKey(e => e.Id).HasIdentity(e => e.Id);
        }

        public async Task<int> ExecuteNonQueryAsync(string sql, params DataParameter[] dataParameters) =>
            await Connection.ExecuteAsync(sql, dataParameters);

        public async Task<IList<T>> QueryAsync<T>(string sql, params DataParameter[] dataParameters) =>
            await Connection.QueryToListAsync<T>(sql, dataParameters);

        public void Dispose() => _connection?.Dispose();
    }

    public class EntityRepository<TEntity>(INopDataProvider dataProvider, IEventPublisher eventPublisher) : IRepository<TEntity>
        where TEntity : BaseEntity
    {
        private ITable<TEntity> Entities => dataProvider.Connection.GetTable<TEntity>();

        public IQueryable<TEntity> Table => Entities;

        /// <summary>
        /// Reads the table on every call, with neither the cache nor the soft-delete filter that
        /// nopCommerce's repository applies.
        /// </summary>
        public async Task<TEntity> GetByIdAsync(int? id) =>
            id is null or 0 ? null : await Entities.FirstOrDefaultAsync(e => e.Id == id.Value);

        public async Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue) =>
            await (func?.Invoke(Table) ?? Table).ToPagedListAsync(pageIndex, pageSize);

        public async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            entity.Id = await dataProvider.Connection.InsertWithInt32IdentityAsync(entity);
            if (publishEvent)
                await eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(entity));
        }

        /// <summary>
        /// Inserts rows one at a time with no transaction, so a failure leaves the earlier rows in
        /// place. nopCommerce bulk-inserts inside a transaction.
        /// </summary>
        public async Task InsertAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            foreach (var entity in entities)
                await InsertAsync(entity, publishEvent);
        }

        public async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            await dataProvider.Connection.UpdateAsync(entity);
            if (publishEvent)
                await eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
        }

        /// <summary>
        /// Always removes the row, whereas nopCommerce marks an ISoftDeletedEntity as deleted and
        /// updates it instead.
        /// </summary>
        public async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            await dataProvider.Connection.DeleteAsync(entity);
            if (publishEvent)
                await eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }

        public async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            foreach (var entity in entities)
                await DeleteAsync(entity, publishEvent);
        }
    }
}

namespace System.Linq
{
    /// <summary>
    /// Async query extensions the plug-in calls, handed on to linq2db
    /// </summary>
    public static class NopQueryableExtensions
    {
        public static async Task<bool> AnyAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
            (await (predicate is null ? source : source.Where(predicate)).Take(1).ToListAsync()).Count > 0;

        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => LinqToDB.Async.AsyncExtensions.ToListAsync(source);

        public static async Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
            (await (predicate is null ? source : source.Where(predicate)).Take(1).ToListAsync()).FirstOrDefault();

        public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize, bool getOnlyTotalCount = false)
        {
            pageSize = Math.Max(pageSize, 1);
            // The count runs synchronously on the calling thread, unlike nopCommerce's awaited
            // count.
            var count = source.Count();
            var skip = (long)pageIndex * pageSize;
            var items = getOnlyTotalCount || skip >= count ? [] : await source.Skip((int)skip).Take(pageSize).ToListAsync();
            return new PagedList<T>(items, pageIndex, pageSize, count);
        }
    }
}

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    /// <summary>
    /// Table and column names given by every INameCompatibility of the loaded assemblies
    /// </summary>
    public static class NameCompatibilityManager
    {
        private static readonly Lazy<List<INameCompatibility>> _compatibilities = new(() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>(); } })
            .Where(t => typeof(INameCompatibility).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
            .Select(t => (INameCompatibility)Activator.CreateInstance(t)).ToList());

        public static string GetTableName(Type type) =>
            _compatibilities.Value.Select(c => c.TableNames.GetValueOrDefault(type)).FirstOrDefault(n => n is not null) ?? type.Name;

        public static string GetColumnName(Type type, string propertyName) =>
            _compatibilities.Value.Select(c => c.ColumnName.GetValueOrDefault((type, propertyName))).FirstOrDefault(n => n is not null) ?? propertyName;
    }
}

namespace Nop.Data.Mapping.Builders
{
    public interface IEntityBuilder
    {
        void MapEntity(CreateTableExpressionBuilder table);
    }

    public abstract class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType { NoMatter, Installation, Update, NoDependencies }

    /// <summary>
    /// A migration whose version is taken from a date and time
    /// </summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime.Length > 19 ? dateTime[..19] : dateTime, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture).Ticks, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>
        /// Adds the Id key, the columns of the entity's builder, then every other property of the entity by its type
        /// </summary>
        public static void RetrieveTableExpressions(this CreateTableExpressionBuilder builder, Type type)
        {
            builder.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

            var entityBuilder = type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(IEntityBuilder).IsAssignableFrom(t)
                && t.BaseType is { IsGenericType: true } b && b.GetGenericArguments()[0] == type);
            if (entityBuilder is not null)
                ((IEntityBuilder)Activator.CreateInstance(entityBuilder)).MapEntity(builder);

            var defined = builder.Expression.Columns.Select(c => c.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && !defined.Contains(p.Name) && p.GetCustomAttribute<NotColumnAttribute>() is null))
            {
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var nullable = Nullable.GetUnderlyingType(property.PropertyType) is not null || propertyType == typeof(string);
                var column = builder.WithColumn(NameCompatibilityManager.GetColumnName(type, property.Name));
                // Types not listed here, such as Guid, double or byte arrays, fall through to an
                // Int32 column, whereas nopCommerce gives them their own column types.
                var options = propertyType == typeof(string) ? column.AsString(int.MaxValue)
                    : propertyType == typeof(bool) ? column.AsBoolean()
                    : propertyType == typeof(DateTime) ? column.AsDateTime2()
                    : propertyType == typeof(decimal) ? column.AsDecimal(18, 4)
                    : propertyType == typeof(long) ? column.AsInt64()
                    : column.AsInt32();
                if (nullable)
                    options.Nullable();
                else
                    options.NotNullable();
            }
        }

        public static ICreateTableColumnOptionOrWithColumnSyntax ForeignKey<TPrimary>(this ICreateTableColumnOptionOrWithColumnSyntax column,
            string primaryColumnName = null, Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity =>
            column.Indexed().ForeignKey(NameCompatibilityManager.GetTableName(typeof(TPrimary)), primaryColumnName ?? nameof(BaseEntity.Id)).OnDelete(onDelete);
    }
}
