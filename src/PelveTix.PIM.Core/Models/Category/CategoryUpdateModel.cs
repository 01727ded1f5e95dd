namespace PelveTix.PIM.Core.Models.Category
{
    /// <summary>An add model with the modification time the edit started from.</summary>
    public class CategoryUpdateModel : CategoryAddModel
    {
        public DateTime ModifiedUtcDate { get; set; }
    }
}
