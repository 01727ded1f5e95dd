/*
 * Checks that a product variant's friendly id and name are present, adding one message for each
 * missing field to the caller's error list.
 */
using System.Collections.Generic;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.ProductVariant.ValidationRules
{
    public class RequiredFields : IValidationRule
    {
        public const string NameRequired = "Name is required";
        public const string IdRequired = "Id is required";

        private readonly ProductVariantValidationModel _data;

        public RequiredFields(ProductVariantValidationModel data)
        {
            _data = data;
        }

        /// <summary>
        /// Both checks always run, so data missing both fields gives two messages, IdRequired
        /// first; null and empty strings both count as missing.
        /// </summary>
        public void Run(ICollection<string> foundErrors)
        {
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
