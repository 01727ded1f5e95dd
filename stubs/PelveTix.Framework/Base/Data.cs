// Stand-in for the maker's framework (its base database: export templates, custom fields, tenant clients, settings); not the real framework.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.Shared.Core.Data;

namespace PelveTix.Base.Core.Data.Entities
{
    /// <summary>A tenant's export template: the fields (PropertiesReadableJson) one export service (EntityId) exports.</summary>
    public class ExportTemplate
    {
        public string ExportTemplateId { get; set; }
        public string TenantId { get; set; }
        public string EntityId { get; set; }
        public string Name { get; set; }
        public string PropertiesReadableJson { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime? DeletedUtc { get; set; }
    }

    /// <summary>A tenant's custom field on one custom field entity.</summary>
    public class CustomField
    {
        public string CustomFieldId { get; set; }
        public string TenantId { get; set; }
        public string CustomFieldEntityId { get; set; }
        public string Title { get; set; }
        public string FieldKey { get; set; }
        public PelveTix.Auth.Contract.Types.CustomFieldDataType DataType { get; set; }
        public PelveTix.Auth.Contract.Types.CustomFieldType FieldType { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>JSON list of the options of a list field.</summary>
        public string OptionValuesJson { get; set; }
        /// <summary>JSON list of additional settings items (Key, JsonValue, AssemblyQualifiedValueName).</summary>
        public string AdditionalSettingsJson { get; set; }
        public int SortOrder { get; set; }
    }

    public class CustomFieldValue
    {
        public int Id { get; set; }
        public string CustomFieldId { get; set; }
        public string EntityId { get; set; }
        public string TenantId { get; set; }
        public string StringValue { get; set; }
        public int? IntValue { get; set; }
        public decimal? DecimalValue { get; set; }
        public DateTime? DateTimeValue { get; set; }
        public bool? BoolValue { get; set; }
        public TimeSpan? TimeSpanValue { get; set; }
    }

    /// <summary>An API client of a tenant, speaking for one entity (for the PIM, a customer).</summary>
    public class BasicAuthTenantClient
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string TenantId { get; set; }
        public string EntityId { get; set; }
    }

    /// <summary>A setting value for a tenant or user (EntityId), stored as JSON.</summary>
    public class Setting
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string EntityId { get; set; }
        public string JsonValue { get; set; }
    }
}

namespace PelveTix.Base.Core.Data
{
    public interface IStorage
    {
        DbSet<ExportTemplate> ExportTemplates { get; }
        DbSet<CustomField> CustomFields { get; }
        DbSet<CustomFieldValue> CustomFieldValues { get; }
        DbSet<BasicAuthTenantClient> BasicAuthTenantClients { get; }
        DbSet<Setting> Settings { get; }
        int SaveChanges();
    }

    public class BaseDatabaseManager : DbContext, IStorage
    {
        public BaseDatabaseManager(DbContextOptions<BaseDatabaseManager> options) : base(options)
        {
        }

        public DbSet<ExportTemplate> ExportTemplates { get; set; }
        public DbSet<CustomField> CustomFields { get; set; }
        public DbSet<CustomFieldValue> CustomFieldValues { get; set; }
        public DbSet<BasicAuthTenantClient> BasicAuthTenantClients { get; set; }
        public DbSet<Setting> Settings { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ExportTemplate>().HasKey(x => x.ExportTemplateId);
            modelBuilder.Entity<CustomField>().HasKey(x => x.CustomFieldId);
            modelBuilder.Entity<BasicAuthTenantClient>().HasKey(x => x.UserName);
        }
    }

    /// <summary>Saves a base database context inside its own transaction.</summary>
    public class BaseDbTransactionHandler : IDbTransactionHandler
    {
        public BaseDbTransactionHandler(BaseDatabaseManager storage)
        {
            Storage = storage;
        }

        public BaseDatabaseManager Storage { get; }

        public IDbContextTransaction BeginTransaction() => Storage.Database.BeginTransaction();

        public int SaveChanges() => Storage.SaveChanges();

        public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => Storage.SaveChangesAsync(cancellationToken);
    }
}

namespace PelveTix.Base.Core.Models.Service
{
    public class BasicAuthTenantClientModel
    {
        public string UserName { get; set; }
        public string TenantId { get; set; }
        public string EntityId { get; set; }
    }
}
