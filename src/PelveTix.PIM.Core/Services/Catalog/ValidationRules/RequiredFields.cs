/*
 * Adds a fixed message to the caller's error collection for each field that is null or empty; the
 * two checks run independently, so a model missing both yields two errors.
 */
namespace PelveTix.PIM.Core.Services.Catalog.ValidationRules;

using PelveTix.Shared.Core.Helpers.Validation.Rules;

/// <summary>
/// Validates if required fields are populated.
/// </summary>
public class RequiredFields : IValidationRule
{
    public const string NameRequired = "Name is required";
    public const string IdRequired = "Id is required";

    private readonly CatalogValidationModel _data;

    public RequiredFields(CatalogValidationModel data)
    {
        _data = data;
    }

    /// <summary>
    /// Only appends to the collection passed in and returns nothing.
    /// </summary>
    public void Run(ICollection<string> foundErrors)
    {
        // The "Id is required" message is driven by FriendlyId.
        if (string.IsNullOrEmpty(_data.FriendlyId))
        {
            foundErrors.Add(IdRequired);
        }
        if (string.IsNullOrEmpty(_data.Name))
        {
            foundErrors.Add(NameRequired);
        }
    }
}
