/*
 * Builds the rule list for validating a catalog update: a stored-entity edit rule given the
 * update's ModifiedUtcDate, then required-field and name rules, all reading the same update model.
 */
namespace PelveTix.PIM.Core.Services.Catalog;

using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Services.Catalog.ValidationRules;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

public class CatalogUpdateValidator : RuleValidator
{
    public CatalogUpdateValidator(CatalogUpdateModel data, BaseEntity storedEntity)
    {
        _rules = new List<IValidationRule>
        {
            new BaseEntityEditRule(storedEntity, data.ModifiedUtcDate),
            new RequiredFields(data),
            new NameValidator(data)
        };
    }
}
