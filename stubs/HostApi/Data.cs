// Stand-in of the host platform (Nop.Data): the in-memory shop data seeded from the stand-in's JSON file, and the
// SQLite database (through linq2db) that holds settings, string resources and the plug-ins' own tables.
using System.Linq.Expressions;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Blogs;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.News;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Core.Domain.Vendors;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using Nop.Data.Migrations;

namespace Nop.Data
{
    /// <summary>The shop's data, held in memory and seeded at start from a JSON file.</summary>
    public class StoreData
    {
        public List<Store> Stores { get; set; } = new();
        public List<Language> Languages { get; set; } = new();
        public List<Product> Products { get; set; } = new();
        public List<Category> Categories { get; set; } = new();
        public List<Manufacturer> Manufacturers { get; set; } = new();
        public List<Vendor> Vendors { get; set; } = new();
        public List<BlogPost> BlogPosts { get; set; } = new();
        public List<NewsItem> NewsItems { get; set; } = new();
        public List<Topic> Topics { get; set; } = new();
        public List<Customer> Customers { get; set; } = new();
        public List<CustomerRole> CustomerRoles { get; set; } = new();

        /// <summary>Whether a date (now, when none is given) falls between an entity's start and end dates, where it has them.</summary>
        public static bool IsWithinDates(DateTime? startDateUtc, DateTime? endDateUtc, DateTime? dateTime = null)
        {
            var now = dateTime ?? DateTime.UtcNow;
            return (startDateUtc ?? now) <= now && (endDateUtc ?? now) >= now;
        }

        public static StoreData Load(string path) => Newtonsoft.Json.JsonConvert.DeserializeObject<StoreData>(File.ReadAllText(path));
    }

    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue);
        Task InsertAsync(TEntity entity);
        Task UpdateAsync(TEntity entity);
        Task DeleteAsync(TEntity entity);
    }

    /// <summary>The SQLite database: its connection string and the mapping of every entity that lives in it.</summary>
    public class NopDataProvider
    {
        private readonly MappingSchema _mappingSchema = new();

        public NopDataProvider(string connectionString, IEnumerable<Type> entityTypes, IEnumerable<INameCompatibility> nameCompatibilities)
        {
            ConnectionString = connectionString;
            TableNames = nameCompatibilities.SelectMany(n => n.TableNames).ToDictionary(p => p.Key, p => p.Value);
            var builder = new FluentMappingBuilder(_mappingSchema);
            foreach (var type in entityTypes)
                typeof(NopDataProvider).GetMethod(nameof(MapEntity), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(type).Invoke(null, new object[] { builder, GetTableName(type) });
            builder.Build();
        }

        public string ConnectionString { get; }

        public Dictionary<Type, string> TableNames { get; }

        public string GetTableName(Type type) => TableNames.TryGetValue(type, out var name) ? name : type.Name;

        /// <summary>A table for each plain property; enum views of other columns stay out.</summary>
        private static void MapEntity<T>(FluentMappingBuilder builder, string tableName) where T : BaseEntity
        {
            var entity = builder.Entity<T>().HasTableName(tableName);
            entity.Property(e => e.Id).IsPrimaryKey().IsIdentity();
            foreach (var property in typeof(T).GetProperties().Where(p => !p.PropertyType.IsColumnType()))
            {
                var parameter = Expression.Parameter(typeof(T));
                entity.Property(Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(parameter, property), typeof(object)), parameter)).IsNotColumn();
            }
        }

        public DataConnection CreateConnection() =>
            new(new DataOptions().UseSQLite(ConnectionString).UseMappingSchema(_mappingSchema));

        public void CreateTableIfNotExists<T>() where T : BaseEntity
        {
            using var db = CreateConnection();
            db.CreateTable<T>(tableOptions: TableOptions.CreateIfNotExists);
        }
    }

    public class EntityRepository<TEntity> : IRepository<TEntity>, IDisposable where TEntity : BaseEntity
    {
        private readonly DataConnection _db;

        public EntityRepository(NopDataProvider dataProvider) => _db = dataProvider.CreateConnection();

        public IQueryable<TEntity> Table => _db.GetTable<TEntity>();

        public async Task<TEntity> GetByIdAsync(int? id) => id.HasValue ? await Table.FirstOrDefaultAsync(e => e.Id == id.Value) : null;

        public async Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = func?.Invoke(Table) ?? Table;
            pageIndex = Math.Max(pageIndex, 0);
            var items = await query.Skip((int)Math.Min((long)pageIndex * pageSize, int.MaxValue)).Take(pageSize).ToListAsync();
            return new PagedList<TEntity>(items, pageIndex, pageSize, await query.CountAsync());
        }

        /// <summary>
        /// No entity event is published by these three methods, unlike nopCommerce's repository,
        /// which by default publishes inserted, updated and deleted events. So event consumers such
        /// as CacheEventConsumer get no calls from here.
        /// </summary>
        public async Task InsertAsync(TEntity entity) => entity.Id = await _db.InsertWithInt32IdentityAsync(entity);

        public Task UpdateAsync(TEntity entity) => _db.UpdateAsync(entity);

        /// <summary>
        /// This always removes the row. nopCommerce's repository instead sets Deleted on entities
        /// that support soft deletion.
        /// </summary>
        public Task DeleteAsync(TEntity entity) => _db.DeleteAsync(entity);

        public void Dispose() => _db.Dispose();
    }
}

namespace Nop.Data.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>Whether a property of this type gets a column: plain types do, enums (views of other columns) and lists don't.</summary>
        public static bool IsColumnType(this Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return !type.IsEnum && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid));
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
}

namespace Nop.Data.Mapping.Builders
{
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Migrations
{
    public class NopMigrationAttribute : MigrationAttribute
    {
        /// <summary>
        /// Only this one date format parses here, and any other format throws FormatException.
        /// nopCommerce's attribute accepts several date formats.
        /// </summary>
        public NopMigrationAttribute(string dateTime, string description)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", System.Globalization.CultureInfo.InvariantCulture).Ticks, description)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SkipMigrationOnUpdateAttribute : Attribute
    {
    }

    public interface IMigrationManager
    {
        void BuildTable<TEntity>(ICreateExpressionRoot create) where TEntity : BaseEntity;
    }

    public class MigrationManager : IMigrationManager
    {
        private readonly NopDataProvider _dataProvider;

        public MigrationManager(NopDataProvider dataProvider) => _dataProvider = dataProvider;

        /// <summary>A column for each plain property, then the entity's own builder.</summary>
        public void BuildTable<TEntity>(ICreateExpressionRoot create) where TEntity : BaseEntity
        {
            var table = (CreateTableExpressionBuilder)create.Table(_dataProvider.GetTableName(typeof(TEntity)));
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();
            foreach (var property in typeof(TEntity).GetProperties().Where(p => p.Name != nameof(BaseEntity.Id) && p.CanWrite && p.PropertyType.IsColumnType()))
            {
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var column = table.WithColumn(property.Name);
                var typed = type == typeof(string) ? column.AsString(int.MaxValue)
                    : type == typeof(bool) ? column.AsBoolean()
                    : type == typeof(decimal) ? column.AsDecimal(18, 4)
                    : type == typeof(DateTime) ? column.AsDateTime2()
                    : type == typeof(Guid) ? column.AsGuid()
                    : type == typeof(long) ? column.AsInt64()
                    : column.AsInt32();
                if (type == typeof(string) || property.PropertyType != type)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }

            var builderType = typeof(TEntity).Assembly.GetTypes().FirstOrDefault(t => typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(t) && !t.IsAbstract);
            if (builderType != null)
                ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);
        }
    }

    /// <summary>Runs a plug-in's migrations with the FluentMigrator runner on the SQLite database.</summary>
    public static class PluginMigrator
    {
        public static void Up(Assembly assembly, NopDataProvider dataProvider) => Run(assembly, dataProvider, true);

        public static void Down(Assembly assembly, NopDataProvider dataProvider) => Run(assembly, dataProvider, false);

        private static void Run(Assembly assembly, NopDataProvider dataProvider, bool up)
        {
            using var services = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(rb => rb.AddSQLite().WithGlobalConnectionString(dataProvider.ConnectionString).ScanIn(assembly).For.Migrations())
                .AddSingleton<IMigrationManager>(new MigrationManager(dataProvider))
                .BuildServiceProvider(false);
            using var scope = services.CreateScope();
            var runner = scope.ServiceProvider.GetRequiredService<IMigrationRunner>();
            var migrations = assembly.GetTypes()
                .Where(t => typeof(IMigration).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<NopMigrationAttribute>() != null)
                .OrderBy(t => t.GetCustomAttribute<NopMigrationAttribute>().Version).ToList();
            if (!up)
                migrations.Reverse();
            foreach (var type in migrations)
            {
                var migration = (IMigration)ActivatorUtilities.CreateInstance(scope.ServiceProvider, type);
                if (up)
                    runner.Up(migration);
                else
                    runner.Down(migration);
            }
        }
    }
}
