/*
 * Maps PIM data entities (product variants, products, categories, customers, vendors) to the get
 * and list models the server returns, with one nested static helper per entity kind. The helpers
 * call each other: a product embeds its category, a customer or vendor embeds its address through
 * AddressHelper, and a customer can embed its catalogs through CatalogHelper, which in turn
 * converts product variants. Related objects that are missing become empty models rather than
 * null. The exception is the variant list model, where absent product or category data leaves
 * those fields null.
 */
using System.Collections.Generic;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.Address;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Models.Vendor;

namespace PelveTix.PIM.Server.Code.Helpers
{
    public static partial class PIMEntityConverter
    {
        #region ProductVariant
        public static class ProductVariantHelper
        {
            /// <summary>
            /// Reads ProductId and ProductName from the variant's own properties, not from the
            /// Product navigation that EntityToListModel walks.
            /// </summary>
            public static ProductVariantGetModel EntityToGetModel(ProductVariant entity)
            {
                var model = new ProductVariantGetModel()
                {
                    ProductId = entity.ProductId,
                    ProductVariantId = entity.ProductVariantId,
                    Name = entity.Name,
                    Description = entity.Description,
                    FriendlyId = entity.FriendlyId,

                    CreatedUtc = entity.CreatedUtc,
                    ModifiedUtc = entity.ModifiedUtc,
                    DataEntrySource = entity.DataEntrySource,

                    ProductName = entity.ProductName
                };

                return model;
            }

            /// <summary>
            /// Converts each entity in order with EntityToListModel. An empty list gives an empty
            /// result, and the list itself must not be null.
            /// </summary>
            public static List<ProductVariantListModel> EntitiesToListModel(List<ProductVariant> entities)
            {
                List<ProductVariantListModel> models = new List<ProductVariantListModel>();
                foreach (ProductVariant entity in entities)
                {
                    models.Add(EntityToListModel(entity));
                }

                return models;
            }

            /// <summary>
            /// Unlike the get model, ProductId and CategoryId here hold the FriendlyId of the
            /// related product and category, not their keys.
            /// </summary>
            public static ProductVariantListModel EntityToListModel(ProductVariant entity)
            {
                // Null-conditional access lets a variant with no loaded Product, or a product with
                // no Category, still convert. The affected category or product fields are then
                // null.
                ProductVariantListModel model = new ProductVariantListModel()
                {
                    ProductVariantId = entity.ProductVariantId,
                    Name = entity.Name,
                    Description = entity.Description,
                    FriendlyId = entity.FriendlyId,
                    ModifiedUtc = entity.ModifiedUtc,

                    CategoryId = entity.Product?.Category?.FriendlyId,
                    CategoryName = entity.Product?.Category?.Name,

                    ProductId = entity.Product?.FriendlyId,
                    ProductName = entity.Product?.Name,

                    DataEntrySource = entity.DataEntrySource
                };
                return model;
            }
        }
        #endregion

        #region Product
        public static class ProductHelper
        {
            public static ProductGetModel EntityToGetModel(Product entity)
            {
                // A product without a category gets an empty CategoryGetModel instead of null, so
                // code that reads model.Category needs no null check.
                ProductGetModel model = new ProductGetModel
                {
                    ProductId = entity.ProductId,
                    Name = entity.Name,
                    Description = entity.Description,
                    FriendlyId = entity.FriendlyId,

                    CreatedUtc = entity.CreatedUtc,
                    ModifiedUtc = entity.ModifiedUtc,
                    DataEntrySource = entity.DataEntrySource,

                    Category = entity.Category != null ? PIMEntityConverter.CategoryHelper.EntityToGetModel(entity.Category) : new CategoryGetModel()
                };
                return model;
            }
        }
        #endregion

        #region Category
        public static class CategoryHelper
        {
            /// <summary>
            /// Copies only the category's own fields; no related products are converted.
            /// </summary>
            public static CategoryGetModel EntityToGetModel(Category entity)
            {
                var model = new CategoryGetModel
                {
                    CategoryId = entity.CategoryId,
                    Name = entity.Name,
                    Description = entity.Description,
                    FriendlyId = entity.FriendlyId,

                    CreatedUtc = entity.CreatedUtc,
                    ModifiedUtc = entity.ModifiedUtc,
                    SyncDateUtc = entity.SyncDateUtc,
                    DataEntrySource = entity.DataEntrySource
                };

                return model;
            }
        }
        #endregion

        #region Customer

        public static class CustomerHelper
        {
            public static CustomerGetModel EntityToGetModel(Customer entity, bool includeCatalogs = false)
            {
                CustomerGetModel model = new CustomerGetModel
                {
                    CustomerId = entity.CustomerId,
                    Name = entity.Name,
                    Description = entity.Description,
                    FriendlyId = entity.FriendlyId,

                    CreatedUtc = entity.CreatedUtc,
                    ModifiedUtc = entity.ModifiedUtc,
                    SyncDateUtc = entity.SyncDateUtc,
                    DataEntrySource = entity.DataEntrySource,

                    // ExternalId and OrganizationNumber were not copied, so the overview lost them
                    // and an edit form built from this model blanked them on save.
                    ExternalId = entity.ExternalId,
                    OrganizationNumber = entity.OrganizationNumber,
                    GLN = entity.GLN,
                };

                if (includeCatalogs == true)
                {
                    // Here includeCatalogs is true and is passed on as CatalogHelper's
                    // includeRelations, so each catalog also carries its product variants. This
                    // needs CustomersCatalogs, each Catalog and its variant join rows to be
                    // loaded.
                    foreach (CustomerCatalog customerCatalog in entity.CustomersCatalogs)
                    {
                        model.Catalogs.Add(CatalogHelper.EntityToGetModel(customerCatalog.Catalog, includeCatalogs));
                    }
                }

                // Set after the initializer. Both branches produce a model, so Address on the
                // result is never null.
                model.Address = entity.Address != null ? PIMEntityConverter.AddressHelper.EntityToGetModel(entity.Address) : new AddressGetModel();
                return model;
            }
        }
        #endregion

        #region Vendor

        public static class VendorHelper
        {
            /// <summary>
            /// Like CustomerHelper: a vendor without an address gets an empty AddressGetModel.
            /// </summary>
            public static VendorGetModel EntityToGetModel(Vendor entity)
            {
                // Vendors have no catalog option; only their own fields and the address are
                // copied.
                return new VendorGetModel
                {
                    VendorId = entity.VendorId,
                    Name = entity.Name,
                    Description = entity.Description,
                    FriendlyId = entity.FriendlyId,
                    ExternalId = entity.ExternalId,

                    CreatedUtc = entity.CreatedUtc,
                    ModifiedUtc = entity.ModifiedUtc,
                    SyncDateUtc = entity.SyncDateUtc,
                    DataEntrySource = entity.DataEntrySource,

                    OrganizationNumber = entity.OrganizationNumber,
                    GLN = entity.GLN,
                    Address = entity.Address != null ? PIMEntityConverter.AddressHelper.EntityToGetModel(entity.Address) : new AddressGetModel()
                };
            }
        }
        #endregion
    }
}
