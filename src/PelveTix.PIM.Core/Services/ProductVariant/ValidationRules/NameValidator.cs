/*
 * Checks a product variant name against a length range of 1 to 50 characters and adds at most one
 * error message to the shared list.
 */
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.ProductVariant.ValidationRules;

public class NameValidator : IValidationRule
{
    private readonly ProductVariantValidationModel _data;

    public static int MaxLength { get; private set; } = 50;

    public static int MinLength { get; private set; } = 1;

    public static string MinLengthErrorMessage => $"Name must be at least {MinLength} characters";

    public static string MaxLengthErrorMessage => $"Name must be shorter than {MaxLength} characters";

    public NameValidator(ProductVariantValidationModel data)
    {
        _data = data;
    }

    /// <inheritdoc />
    public void Run(ICollection<string> foundErrors)
    {
        // A null or empty name reports the minimum-length error and returns, so the check below
        // never sees null.
        if (string.IsNullOrEmpty(_data.Name) || _data.Name.Length < MinLength)
        {
            foundErrors.Add(MinLengthErrorMessage);
            return;
        }

        // The upper bound is inclusive: a 50-character name passes and a 51-character name fails.
        if (_data.Name.Length > MaxLength)
        {
            foundErrors.Add(MaxLengthErrorMessage);
        }
    }
}
