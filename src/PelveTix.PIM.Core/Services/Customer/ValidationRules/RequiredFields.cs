/*
 * Checks a customer model for a missing FriendlyId and Name, adding one fixed message per missing
 * value to the caller's error collection.
 */
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Customer.ValidationRules;

public class RequiredFields(CustomerValidationModel data) : IValidationRule
{
    public const string NameRequired = "Name is required";
    public const string IdRequired = "Id is required";

    private readonly CustomerValidationModel _data = data;

    /// <summary>
    /// Both checks always run, so a model lacking both values yields IdRequired and then
    /// NameRequired.
    /// </summary>
    public void Run(ICollection<string> foundErrors)
    {
        if(string.IsNullOrEmpty(_data.FriendlyId))
        {
            foundErrors.Add(IdRequired);
        }
        if (string.IsNullOrEmpty(_data.Name))
        {
            foundErrors.Add(NameRequired);
        }
    }
}
