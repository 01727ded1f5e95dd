/*
 * Builds a category validator by filling the inherited _rules list with a RequiredFields rule and
 * a NameValidator rule over the same model.
 */
using PelveTix.PIM.Core.Services.Category.ValidationRules;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Category;

public class CategoryAddValidator : RuleValidator
{
    public CategoryAddValidator(CategoryValidationModel data)
    {
        _rules =
        [
            new RequiredFields(data),
            new NameValidator(data)
		];
    }
}
