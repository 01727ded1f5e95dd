using PelveTix.PIM.Core.Services.Vendor.ValidationRules;
using System.Collections.Generic;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Vendor
{
    public class VendorAddValidator : RuleValidator
    {
        /// <summary>
        /// RequiredFields and NameValidator here resolve from the Vendor.ValidationRules
        /// namespace, not the product variant ones.
        /// </summary>
        public VendorAddValidator(VendorValidationModel data)
        {
            _rules = new List<IValidationRule>
            {
                new RequiredFields(data),
                new NameValidator(data)
            };
        }
    }
}
