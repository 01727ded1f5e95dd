/*
 * Checks that FriendlyId and Name are non-empty, adding one message per missing field; both checks
 * always run, so input lacking both yields two errors.
 */
using System.Collections.Generic;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Product.ValidationRules
{
    public class RequiredFields(ProductValidationModel data) : IValidationRule
    {
        public const string NameRequired = "Name is required";
        public const string IdRequired = "Id is required";
        private readonly ProductValidationModel _data = data;

        public void Run(ICollection<string> foundErrors)
        {
            // Null and "" both fail; whitespace-only values pass.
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
}
