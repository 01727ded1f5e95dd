using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules;

/// <summary>
/// One check of an import sheet; it yields an error for every cell that breaks it.
/// </summary>
public interface IProductImportValidationRule
{
    IEnumerable<ProductImportValidationError> Validate();
}
