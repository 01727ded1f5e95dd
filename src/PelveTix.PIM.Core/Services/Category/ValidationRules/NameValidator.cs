/*
 * Checks a category name against static length bounds of 1 and 50 characters, adding at most one
 * message to the shared error collection.
 */
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Category.ValidationRules;

public class NameValidator : IValidationRule
{
    private readonly CategoryValidationModel _data;

    public static int MaxLength { get; private set; } = 50;
    public static int MinLength { get; private set; } = 1;

    public static string MinLengthErrorMessage => $"Name must be at least {MinLength} characters";
    public static string MaxLengthErrorMessage => $"Name must be shorter than {MaxLength} characters";

    public NameValidator(CategoryValidationModel data)
    {
        _data = data;
    }

    public void Run(ICollection<string> foundErrors)
    {
        // Null or empty names get the minimum-length message. The else-if means a name never gets
        // both messages: 50 characters passes, while 51 adds the maximum message.
        if (string.IsNullOrEmpty(_data.Name) || _data.Name.Length < MinLength)
        {
            foundErrors.Add(MinLengthErrorMessage);
        }
        else if (_data.Name.Length > MaxLength)
        {
            foundErrors.Add(MaxLengthErrorMessage);
        }
    }
}
