/*
 * Checks a catalog name's length and adds at most one message to the shared error list.
 */
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Catalog.ValidationRules;

public class NameValidator : IValidationRule
{
    private readonly CatalogValidationModel _data;
    public static int MaxLength { get; private set; } = 50;
    public static int MinLength { get; private set; } = 1;
    public static string MinLengthErrorMessage => $"Name must be at least {MinLength} characters";
    public static string MaxLengthErrorMessage => $"Name must be shorter than {MaxLength} characters";

    public NameValidator(CatalogValidationModel data)
    {
        _data = data;
    }

    public void Run(ICollection<string> foundErrors)
	{
		// Null or empty fails the minimum check and stops; with MinLength 1 the length test adds
		// nothing beyond that. A 51-character name passes the minimum check and gets the maximum
		// message, while 50 characters pass both.
		if (string.IsNullOrEmpty(_data.Name) || _data.Name.Length < MinLength)
		{
			foundErrors.Add(MinLengthErrorMessage);
			return;
		}

		if (_data.Name.Length > MaxLength)
		{
			foundErrors.Add(MaxLengthErrorMessage);
		}
	}
}
