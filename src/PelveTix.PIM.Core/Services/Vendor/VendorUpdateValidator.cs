/*
 * Builds the vendor update rules in order: the stored-entity edit rule, given the stored vendor
 * and the model's ModifiedUtcDate, then the required-field and name-length rules.
 */
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.PIM.Core.Services.Vendor.ValidationRules;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Vendor;

public class VendorUpdateValidator : RuleValidator
{
    public VendorUpdateValidator(VendorUpdateModel data, BaseEntity storedEntity)
    {
        _rules =
        [
            new BaseEntityEditRule(storedEntity, data.ModifiedUtcDate),
            new RequiredFields(data),
            new NameValidator(data)
        ];
    }
}
