/*
 * Address transfer models: the update model is the add model unchanged, and the get model adds the
 * stored Id and Name; every field is nullable.
 */
namespace PelveTix.PIM.Core.Models.Address
{
    public class AddressAddModel
    {
        public string? Street { get; set; }
        public string? PostalCode { get; set; }
        public string? City { get; set; }
        public string? CountryCode { get; set; }
        public string? EmailAddress { get; set; }
        public string? PhoneNumber { get; set; }
    }

    public class AddressUpdateModel : AddressAddModel
    {
    }

    public class AddressGetModel : AddressAddModel
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
    }
}
