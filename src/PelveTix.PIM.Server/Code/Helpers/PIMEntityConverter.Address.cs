/*
 * Copies an Address entity field by field into a new AddressGetModel. It is nested in
 * PIMEntityConverter, so the customer and vendor converters reach it as AddressHelper.
 */
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.Address;

namespace PelveTix.PIM.Server.Code.Helpers
{
    public static partial class PIMEntityConverter
    {
        public static class AddressHelper
        {
            /// <summary>
            /// The entity must not be null; the customer and vendor converters check for a missing
            /// address first and use an empty model instead.
            /// </summary>
            public static AddressGetModel EntityToGetModel(Address entity)
            {
                AddressGetModel model = new AddressGetModel
                {
                    City = entity.City,
                    CountryCode = entity.CountryCode,
                    EmailAddress = entity.EmailAddress,
                    Id = entity.Id,
                    Name = entity.Name,
                    PhoneNumber = entity.PhoneNumber,
                    PostalCode = entity.PostalCode,
                    Street = entity.Street,
                };
                return model;
            }
        }
    }
}
