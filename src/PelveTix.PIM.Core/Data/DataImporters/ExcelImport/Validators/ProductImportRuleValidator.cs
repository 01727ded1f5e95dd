/*
 * Runs each rule in list order and appends all of its errors. Later rules still run after earlier
 * ones fail, and errors come back grouped by rule. AddRange enumerates each lazily yielding rule
 * to the end.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Validators;

public class ProductImportRuleValidator
{
    private readonly List<IProductImportValidationRule> _rules;

    public ProductImportRuleValidator(List<IProductImportValidationRule> rules)
    {
        _rules = rules;
    }

    public ProductImportValidationResult Run()
    {
        var result = new ProductImportValidationResult();

        foreach (var rule in _rules)
        {
            result.Errors.AddRange(rule.Validate());
        }

        return result;
    }
}
