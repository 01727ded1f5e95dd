/*
 * Fixed string keys for vendor fields, grouped under a nested Vendor class: three for the vendor
 * itself and six for its address.
 */
namespace PelveTix.PIM.Server.Code.ExportTemplates
{
    public static class VendorExportFieldKeyIds
    {
        public static class Vendor
        {
            public const string Id                  = "vendor_internal_id";
            public const string Name                = "vendor_internal_name";
            public const string Description         = "vendor_internal_description";
            /// <summary>
            /// Each Address_ key stands for one address property, so a single vendor address is
            /// spread over these six keys, which share one prefix.
            /// </summary>
            public const string Address_Id          = "vendor_internal_address_id";
            public const string Address_Name        = "vendor_internal_address_name";
            public const string Address_Street      = "vendor_internal_address_street";
            public const string Address_PostalCode  = "vendor_internal_address_postalcode";
            public const string Address_CountryCode = "vendor_internal_address_countrycode";
            public const string Address_City        = "vendor_internal_address_city";
        }
    }
}
