/*
 * Builds the rule list that the RuleValidator base runs for adding a catalog: the required-fields
 * check, then the name check.
 */
using PelveTix.PIM.Core.Services.Catalog.ValidationRules;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Catalog;

public class CatalogAddValidator : RuleValidator  
{
    public CatalogAddValidator(CatalogValidationModel data, Data.Entities.Catalog existingCatalog)
    {
        _rules = new List<IValidationRule>()
        {
            new RequiredFields(data),
            new NameValidator(data)
        };
    }
}
