/*
 * Assembles the rules for validating a category update: an edit rule given the stored entity and
 * the submitted modified date, followed by required-field and name checks on the submitted data.
 */
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Core.Services.Category.ValidationRules;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Category;

public class CategoryUpdateValidator : RuleValidator
{
    public CategoryUpdateValidator(CategoryUpdateModel data, BaseEntity storedEntity)
    {
        // The rules go into the inherited _rules field, and the update model must be usable where
        // each rule expects its validation model.
        this._rules =
            [
                new BaseEntityEditRule( storedEntity, data.ModifiedUtcDate ),
                new RequiredFields( data ),
                new NameValidator( data ),
            ];
    }
}
