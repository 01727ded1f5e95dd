/*
 * Checks that the product a variant points to was found, is not soft-deleted and has an ID, adding
 * one message for each failed check.
 */
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.ProductVariant.ValidationRules;

public class ProductValidator : IValidationRule
{
    private readonly ProductVariantValidationModel _data;
    private readonly Data.Entities.Product _product;

    public static string ProductNotExistErrorMessage => "The requested product does not exist";

    public static string ProductDeletedErrorMessage => "The requested product is deleted";

    public static string ProductIdInvalidErrorMessage => "The requested product object is missing a valid ID value";

    public ProductValidator(ProductVariantValidationModel data, Data.Entities.Product product)
    {
        _data = data;
        _product = product;
    }

    /// <inheritdoc />
    public void Run(ICollection<string> foundErrors)
    {
        // A missing product stops here with a single error, because the checks below need the
        // object.
        if (_product == null)
        {
            foundErrors.Add(ProductNotExistErrorMessage);
            return;
        }

        // There is no return here, so a deleted product with an empty ID adds both messages.
        if (_product.DeletedUtc != null)
        {
            foundErrors.Add(ProductDeletedErrorMessage);
        }

        if (string.IsNullOrEmpty(_product.ProductId))
        {
            foundErrors.Add(ProductIdInvalidErrorMessage);
        }
    }
}
