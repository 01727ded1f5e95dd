/*
 * One mapped product row: the trimmed id from the product_internal_id column plus its importable
 * field values.
 */
namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models
{
    public class ProductImportRow
    {
        public string FriendlyId { get; set; }

        public int RowNumber { get; set; }

        public List<ProductImportFieldValue> Fields { get; set; } = new();
    }
}
