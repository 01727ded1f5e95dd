/*
 * Builds the rule list for adding a product variant: required fields and name checks, plus a
 * parent product rule that is on by default.
 */
using System.Collections.Generic;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Services.ProductVariant.ValidationRules;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.ProductVariant
{
    public class ProductVariantAddValidator : RuleValidator
    {
        public ProductVariantAddValidator(ProductVariantValidationModel data, bool productMustExistValidation = true, Data.Entities.Product product = null)
        {
            _rules = new List<IValidationRule>
            {
                new RequiredFields(data),
                new NameValidator(data)
            };

            // Passing false skips the parent product rule, so the product argument, null by
            // default, goes unused.
            if (productMustExistValidation)
            {
                _rules.Add(new ProductValidator(data, product));
            }
        }
    }
}
