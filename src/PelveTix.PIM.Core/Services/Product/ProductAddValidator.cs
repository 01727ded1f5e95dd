using System.Collections.Generic;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Services.Product.ValidationRules;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Product
{
    /// <summary>
    /// Builds the rules for adding a product; the category check is on by default.
    /// </summary>
    public class ProductAddValidator : RuleValidator
    {
        public ProductAddValidator(ProductAddModel data, bool categoryMustExistValidation = true, Data.Entities.Category category = null)
        {
            _rules = new List<IValidationRule>
            {
                new RequiredFields(data),
                new NameValidator(data)
            };

            if (categoryMustExistValidation)
            {
                _rules.Add(new CategoryValidator(data, category));
            }
        }
    }
}
