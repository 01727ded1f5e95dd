/*
 * Stops an update marked with the System data entry source from changing which product a variant
 * belongs to, and adds a fixed error to the shared list when it would.
 */
using System;
using System.Collections.Generic;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.ProductVariant.ValidationRules
{
    public class DataEntrySourceRelationReadonly : IValidationRule
    {
        private readonly ProductVariantUpdateModel _data;
        private readonly Data.Entities.ProductVariant _productVariant;
        public static string DataEntrySourceSystemRelationErrorMessage => $"Unable to change relation data. Entity relations handled by ERP";

        public DataEntrySourceRelationReadonly(ProductVariantUpdateModel data, Data.Entities.ProductVariant productVariant)
        {
            _data = data;
            _productVariant = productVariant;
        }
        
        public void Run(ICollection<string> foundErrors)
        {
            // Without a stored variant there is nothing to compare against, so the rule reports it
            // as not found and stops.
            if (_productVariant == null)
            {
                foundErrors.Add("Entity could not be found, or it might have been deleted");
                return;
            }
            
            // Updates from any other source pass this rule, whatever product id they carry.
            if (_data.DataEntrySource != DataEntrySource.System)
                return;

            // Both ids empty means there is no link before or after, so nothing changes.
            if (string.IsNullOrEmpty(_data?.ProductId) && string.IsNullOrEmpty(_productVariant.ProductId))
            {
                return;
            }
            else if (string.IsNullOrEmpty(_data?.ProductId) && !string.IsNullOrEmpty(_productVariant.ProductId))
            {
                // Clearing a product id that the stored variant has is a change and is rejected.
                foundErrors.Add(DataEntrySourceSystemRelationErrorMessage);
                return;
            }

            // Ids are compared ignoring case, so "ABC" against stored "abc" passes, while a new id
            // against a stored empty or null one fails.
            if (!string.IsNullOrEmpty(_data?.ProductId) && !_data.ProductId.Equals(_productVariant.ProductId, StringComparison.OrdinalIgnoreCase))
            {
                foundErrors.Add(DataEntrySourceSystemRelationErrorMessage);
            }
        }
    }
}
