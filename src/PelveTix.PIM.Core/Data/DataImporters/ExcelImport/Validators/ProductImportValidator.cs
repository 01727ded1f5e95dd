/*
 * Fixes the product import rule set: seven rules built over one shared context and run in the
 * listed order. The error list therefore starts with the two product id rules' errors, followed by
 * those of the header, existence, importability, data type and dropdown rules.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Validators;

public class ProductImportValidator : ProductImportRuleValidator
{
    public ProductImportValidator(ProductImportValidationContext productImportValidationContext) : base(new List<IProductImportValidationRule>()
    {
        new ProductImportRequiredProductIdRule(productImportValidationContext),
        new ProductImportDuplicateProductIdRule(productImportValidationContext),

        new ProductImportDuplicateHeaderRule(productImportValidationContext),

        new ProductImportProductExistsRule(productImportValidationContext),

        new ProductImportNotImportableFieldRule(productImportValidationContext),

        new ProductImportDataTypeRule(productImportValidationContext),

        new ProductImportDropDownValueRule(productImportValidationContext)
    })
    {

    }


}
