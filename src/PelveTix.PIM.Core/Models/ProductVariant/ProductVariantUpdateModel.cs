namespace PelveTix.PIM.Core.Models.ProductVariant
{
    /// <summary>An add model with the modification time the edit started from.</summary>
    public class ProductVariantUpdateModel : ProductVariantAddModel
    {
        public DateTime ModifiedUtcDate { get; set; }
    }
}
