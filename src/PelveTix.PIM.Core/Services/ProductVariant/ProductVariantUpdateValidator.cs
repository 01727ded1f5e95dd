/*
 * Assembles the rules for updating a product variant: an edit check against the stored variant and
 * the incoming modified date, required fields, name, and the read-only relation rule, with a
 * product check added on request.
 */
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Services.ProductVariant.ValidationRules;
using System.Collections.Generic;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.ProductVariant
{
    public class ProductVariantUpdateValidator : RuleValidator
    {
        public ProductVariantUpdateValidator(ProductVariantUpdateModel data, Data.Entities.ProductVariant productVariant, bool productMustExist = true, Data.Entities.Product product = null)
        {
            _rules = new List<IValidationRule>
            {
                new BaseEntityEditRule(productVariant, data.ModifiedUtcDate),
                new RequiredFields(data),
                new NameValidator(data),
                new ValidationRules.DataEntrySourceRelationReadonly(data, productVariant)
            };

            // When productMustExist is false, no product rule is added, so the product argument
            // goes unchecked by this validator.
            if (productMustExist)
            {
                _rules.Add(new ProductValidator(data, product));
            }
        }
    }
}
