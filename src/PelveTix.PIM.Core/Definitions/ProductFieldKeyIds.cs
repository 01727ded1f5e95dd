namespace PelveTix.PIM.Core.Definitions
{
    /// <summary>
    /// Provides string constants representing internal key IDs for product fields in the PIM data table.
    /// Use these constants to avoid magic strings when interacting with product fields via the PIM API.
    /// </summary>
    public static class ProductFieldKeyIds
    {
        /// <summary>
        /// Keys for product fields; these string values are stored and looked up, so renaming a
        /// value breaks existing data.
        /// </summary>
        public static class Product
        {
            /// <summary>
            /// Internal key for friendly ID
            /// </summary>
            public const string FriendlyId = "product_internal_id";

            /// <summary>
            /// Internal key for name
            /// </summary>
            public const string Name = "product_internal_name";

            /// <summary>
            /// Internal key for description
            /// </summary>
            public const string Description = "product_internal_description";

            /// <summary>
            /// Internal key for the database ID
            /// </summary>
            public const string Id = "product_internal_db_id";
        }
    }
}
