/*
 * Customer entity with identity fields, sync and anonymization times, an organization number, a
 * GLN and an optional address, plus its catalog link rows.
 */
using PelveTix.Shared.Core.Data;

namespace PelveTix.PIM.Core.Data.Entities
{
    public class Customer : BaseEntity
    {
        public Customer()
        {
        }

        public Customer(string tenantId) : base(tenantId)
        {
        }

        public string CustomerId { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
        public string? ExternalId { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
        public DateTime? SyncDateUtc { get; set; }
        public DateTime? AnonymizedUtc { get; set; }
        public string? OrganizationNumber { get; set; }
        public string? GLN { get; set; }
        /// <summary>
        /// Optional foreign key to Addresses.Id, indexed by the migration; a customer without an
        /// address keeps it null.
        /// </summary>
        public string? AddressId { get; set; }
        public virtual Address? Address { get; set; }
        /// <summary>
        /// Deleting the customer row cascades to these link rows.
        /// </summary>
        public virtual ICollection<CustomerCatalog> CustomersCatalogs { get; set; } = new List<CustomerCatalog>();
    }
}
