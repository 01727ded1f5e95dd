/*
 * Builds the rule list for checking a product update: the stale-edit check against the stored
 * entity, required fields, the name check and the read-only relation rule, plus a category rule
 * only when the caller asks for it.
 */
using System.Collections.Generic;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Services.Product.ValidationRules;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Product
{
    public class ProductUpdateValidator : RuleValidator
    {
        public ProductUpdateValidator(ProductUpdateModel data, Data.Entities.Product productEntity, bool categoryMustExistValidation, Data.Entities.Category category)
        {
            _rules = new List<IValidationRule>
            {
                new BaseEntityEditRule(productEntity, data.ModifiedUtcDate),
                new RequiredFields(data),
                new NameValidator(data),
                new DataEntrySourceRelationReadonly(data, productEntity)
            };

            // When false, the category argument is not used at all, so callers may pass null for
            // it.
            if (categoryMustExistValidation)
            {
                _rules.Add(new CategoryValidator(data, category));
            }
        }
    }
}
