using PelveTix.PIM.Core.Models.Product;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Product.ValidationRules;

/// <summary>
/// Checks the category the product names, as loaded by the service. A product without a category
/// passes; a null category for a named one means none was found for the tenant.
/// </summary>
public class CategoryValidator : IValidationRule
{
    private readonly ProductAddModel _data;
    private readonly Data.Entities.Category _category;

    public static string CategoryNotExistErrorMessage => "The requested category does not exist";

    public static string CategoryDeletedErrorMessage => "The requested category is deleted";

    public CategoryValidator(ProductAddModel data, Data.Entities.Category category)
    {
        _data = data;
        _category = category;
    }

    /// <inheritdoc />
    public void Run(ICollection<string> foundErrors)
    {
        if (string.IsNullOrEmpty(_data.CategoryId))
        {
            return;
        }

        if (_category == null)
        {
            foundErrors.Add(CategoryNotExistErrorMessage);
            return;
        }

        if (_category.DeletedUtc != null)
        {
            foundErrors.Add(CategoryDeletedErrorMessage);
        }
    }
}
