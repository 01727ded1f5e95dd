namespace PelveTix.PIM.Core.Models.Product
{
    /// <summary>An add model with the modification time the edit started from.</summary>
    public class ProductUpdateModel : ProductAddModel
    {
        public DateTime ModifiedUtcDate { get; set; }
    }
}
