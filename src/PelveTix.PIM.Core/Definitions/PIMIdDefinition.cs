/*
 * Each nested class names one PIM entity id type through a fixed Name; having a public
 * parameterless constructor, they satisfy the new() constraint of helpers such as Id<T> in the
 * seed data, which pick the type by generic argument.
 */
using PelveTix.Shared.Core.Helpers;

namespace PelveTix.PIM.Core.Definitions
{
    /// <summary>The PIM's id types; their names are used in ids and in tenant migration.</summary>
    public static class PIMIdDefinition
    {
        public class Customer : IIdDefinition { public string Name => "PIM_Customer"; }
        public class Vendor : IIdDefinition { public string Name => "PIM_Vendor"; }
        public class Category : IIdDefinition { public string Name => "PIM_Category"; }
        public class Catalog : IIdDefinition { public string Name => "PIM_Catalog"; }
        public class Product : IIdDefinition { public string Name => "PIM_Product"; }
        public class ProductVariant : IIdDefinition { public string Name => "PIM_ProductVariant"; }
        public class Address : IIdDefinition { public string Name => "PIM_Address"; }
    }
}
