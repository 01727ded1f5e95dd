/*
 * Builds a customer update validator whose _rules list pairs the stored entity with the incoming
 * ModifiedUtcDate in BaseEntityEditRule, followed by RequiredFields and NameValidator rules over
 * the update model.
 */
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Services.Customer.ValidationRules;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Customer;

public class CustomerUpdateValidator : RuleValidator
{
    public CustomerUpdateValidator(CustomerUpdateModel data, BaseEntity storedEntity)
    {
        _rules =
        [
            new BaseEntityEditRule(storedEntity, data.ModifiedUtcDate),
            new RequiredFields(data),
            new NameValidator(data)
        ];
    }
}
