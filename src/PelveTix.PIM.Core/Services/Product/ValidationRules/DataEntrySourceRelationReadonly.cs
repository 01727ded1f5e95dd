/*
 * Rejects changes to a stored product's category when the update is marked as coming from the
 * System data-entry source; a missing stored product is reported as not found instead.
 */
using System;
using System.Collections.Generic;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Product.ValidationRules
{
    public class DataEntrySourceRelationReadonly(ProductUpdateModel data, Data.Entities.Product product) : IValidationRule
    {
        private readonly ProductUpdateModel _data = data;
        private readonly Data.Entities.Product _product = product;

        public static string DataEntrySourceSystemRelationErrorMessage => $"Unable to change relation data. Entity relations handled by ERP";

        public void Run(ICollection<string> foundErrors)
        {
            if (_product == null)
            {
                foundErrors.Add($"Entity could not be found, or it might have been deleted");
                return;
            }


            if (_data.DataEntrySource != Data.DataEntrySource.System)
            {
                return;
            }

            // Both sides empty means the relation is unchanged, so the update passes.
            if (string.IsNullOrEmpty(_data?.CategoryId) && string.IsNullOrEmpty(_product.CategoryId))
            {
                return;
            }

            // Clearing a stored category counts as a change, e.g. stored "C1" with an empty
            // incoming value.
            if(string.IsNullOrEmpty(_data?.CategoryId) && !string.IsNullOrEmpty(_product.CategoryId))
            {
                foundErrors.Add(DataEntrySourceSystemRelationErrorMessage);
                return;
            }


            // Case is ignored, so stored "C1" and incoming "c1" pass; incoming "C1" against an
            // empty stored value fails because Equals returns false.
            if (!string.IsNullOrEmpty(_data?.CategoryId) && !_data.CategoryId.Equals(_product.CategoryId, StringComparison.OrdinalIgnoreCase))
            {
                foundErrors.Add(DataEntrySourceSystemRelationErrorMessage);
            }

        }
    }
}
