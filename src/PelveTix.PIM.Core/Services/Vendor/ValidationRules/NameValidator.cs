/*
 * Rejects a vendor name whose length falls outside MinLength to MaxLength, adding at most one
 * message per run to the caller's error list.
 */
using System.Collections.Generic;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Vendor.ValidationRules
{
    /// <summary>
    /// Checks vendor name length: 1 to 50 characters, both inclusive.
    /// </summary>
    public class NameValidator : IValidationRule
    {
        public static string MinLengthErrorMessage => $"Name must be at least {MinLength} characters";
        public static string MaxLengthErrorMessage => $"Name must be shorter than {MaxLength} characters";
        /// <summary>
        /// Both bounds have private setters, so only this class can change them, and the two
        /// messages read the current values each time they are built.
        /// </summary>
        public static int MaxLength { get; private set; } = 50;
        public static int MinLength { get; private set; } = 1;
        private readonly VendorValidationModel _data;
        
        public NameValidator(VendorValidationModel data)
        {
            _data = data;
        }

        public void Run(ICollection<string> foundErrors)
        {
            if (string.IsNullOrEmpty(_data.Name) || _data.Name.Length < MinLength)
            {
                foundErrors.Add(MinLengthErrorMessage);
                // Returning here keeps a null name away from the Length test below. It also means
                // a name can never get both messages in one run.
                return;
            }
            // A 50-character name passes; a 51-character name gets the max-length message.
            if (_data.Name.Length > MaxLength)
            {
                foundErrors.Add(MaxLengthErrorMessage);
            }
        }
    }
}
