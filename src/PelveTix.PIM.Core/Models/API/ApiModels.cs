namespace PelveTix.PIM.Core.Models.API
{
    /// <summary>A field of a sync feed: its key and its data type.</summary>
    public class FieldSpec
    {
        public string FieldKey { get; set; }
        public string DataType { get; set; }
    }

    public class FieldValue
    {
        public string FieldKey { get; set; }
        public object? Value { get; set; }
    }

    /// <summary>One exported row: its id, when it changed, and its fields.</summary>
    public class Item
    {
        public string Id { get; set; }
        public DateTime Modified { get; set; }
        public string ModifiedTick { get; set; }
        public List<FieldValue> Fields { get; set; } = new();
    }

    /// <summary>One page of an export service's items.</summary>
    public class ExportItemModel
    {
        public List<Item> Items { get; set; } = new();
        public int TotalNumberOfItems { get; set; }
        public string HighestResultModifiedTick { get; set; }
    }

    /// <summary>The answer to a sync call.</summary>
    public class SyncResponse
    {
        public List<FieldSpec> FieldSpec { get; set; } = new();
        public List<Item> Items { get; set; } = new();
        public int TotalNumberOfItems { get; set; }
        public string HighestResultModifiedTick { get; set; }
        public string Take { get; set; }
    }

    public class VendorProductInformation
    {
        public string VendorId { get; set; }
        public string ProductVariantId { get; set; }
        public string? ProductId { get; set; }
        public string? CategoryId { get; set; }
    }

    public class VendorCategories
    {
        public string VendorId { get; set; }
        public IEnumerable<string> CategoryIds { get; set; }
    }
}
