/*
 * Entity for a postal address with email and phone, keyed by Id, which Customers and Vendors
 * reference through their nullable AddressId column.
 */
using PelveTix.Shared.Core.Data;

namespace PelveTix.PIM.Core.Data.Entities
{
    /// <summary>The postal address and contact details of a customer or vendor.</summary>
    public class Address : BaseEntity
    {
        public Address()
        {
        }

        public Address(string tenantId) : base(tenantId)
        {
        }

        /// <summary>
        /// Primary key; PIMDemoDataSetup builds it from the Address id prefix plus an owner suffix.
        /// </summary>
        public string Id { get; set; }
        public string? Name { get; set; }
        public string? Street { get; set; }
        public string? PostalCode { get; set; }
        public string? City { get; set; }
        public string? CountryCode { get; set; }
        public string? EmailAddress { get; set; }
        public string? PhoneNumber { get; set; }
    }
}
