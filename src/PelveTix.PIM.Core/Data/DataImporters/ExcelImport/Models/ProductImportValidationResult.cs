/*
 * Errors gathered from the rules; valid only when none were collected.
 */
namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

public class ProductImportValidationResult
{
    public bool IsValid => !Errors.Any();

    public List<ProductImportValidationError> Errors { get; set; } = new();
}
