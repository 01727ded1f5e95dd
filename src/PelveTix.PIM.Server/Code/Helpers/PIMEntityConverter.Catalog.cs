/*
 * Turns a Catalog entity into a CatalogGetModel, copying its own fields and timestamps and, on
 * request, the product variants linked to it. That link runs through CatalogProductVariant join
 * rows, and ProductVariantHelper converts the variant on each row.
 */
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Models.Product;

namespace PelveTix.PIM.Server.Code.Helpers
{
    public static partial class PIMEntityConverter
    {
        #region Catalog
        public static class CatalogHelper
        {
            public static CatalogGetModel EntityToGetModel(Catalog entity, bool includeRelations = false)
            {
                var model = new CatalogGetModel
                {
                    CatalogId = entity.CatalogId,
                    Name = entity.Name,
                    Description = entity.Description,
                    FriendlyId = entity.FriendlyId,

                    CreatedUtc = entity.CreatedUtc,
                    ModifiedUtc = entity.ModifiedUtc,
                    SyncDateUtc = entity.SyncDateUtc,
                    DataEntrySource = entity.DataEntrySource,
                };
                // The join rows are read only when relations are asked for. Callers that leave the
                // flag false need not load CatalogProductVariants or their ProductVariant.
                if (includeRelations == true)
                {
                    foreach (CatalogProductVariant item in entity.CatalogProductVariants)
                    {
                        model.ProductVariants.Add(ProductVariantHelper.EntityToGetModel(item.ProductVariant));
                    }
                }

                return model;
            }
        }
        #endregion
    }
}
