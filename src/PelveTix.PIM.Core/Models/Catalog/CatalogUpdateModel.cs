namespace PelveTix.PIM.Core.Models.Catalog
{
    /// <summary>An add model with the modification time the edit started from.</summary>
    public class CatalogUpdateModel : CatalogAddModel
    {
        public DateTime ModifiedUtcDate { get; set; }
    }
}
