/*
 * Sets up validation for adding a customer by filling the inherited rule list with a
 * required-fields rule and a name rule, both over the same customer data.
 */
using PelveTix.PIM.Core.Services.Customer.ValidationRules;
using System.Collections.Generic;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Customer
{
    public class CustomerAddValidator : RuleValidator
    {
        public CustomerAddValidator(CustomerValidationModel data)
        {
            _rules = new List<IValidationRule>
            {
                new RequiredFields(data),
                new NameValidator(data)
            };
        }
    }
}
