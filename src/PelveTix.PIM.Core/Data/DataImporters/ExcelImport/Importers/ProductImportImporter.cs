using Microsoft.EntityFrameworkCore;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Services.Product;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Importers;

/// <summary>
/// Writes each row to the tenant's live product with the row's id: its name, description and custom
/// field values, everything else kept as stored.
/// </summary>
public class ProductImportImporter : IProductImportImporter
{
    private readonly IPIMStorage _storage;
    private readonly IProductService _productService;

    public ProductImportImporter(IPIMStorage storage, IProductService productService)
    {
        _storage = storage;
        _productService = productService;
    }

    public async Task<ProductImportResult> ImportAsync(List<ProductImportRow> rows, string tenantId, CancellationToken cancellationToken = default)
    {
        var updates = new List<(ProductImportRow Row, Entities.Product Product, ProductUpdateModel Model)>();
        foreach (var row in rows)
        {
            // The rows were validated, so every id names a live product of the tenant.
            var product = await _storage.Products.FirstAsync(x =>
                x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == row.FriendlyId, cancellationToken);
            updates.Add((row, product, ToUpdateModel(row, product, tenantId)));
        }

        // Every row is checked by the service's rules before any is written, so a row it would
        // refuse (a blank or too long name) leaves all products unchanged.
        var errors = updates.SelectMany(x => ToErrors(x.Row, new ProductUpdateValidator(x.Model, x.Product, false, null).Run())).ToList();
        if (!errors.Any())
        {
            foreach (var update in updates)
            {
                var response = await _productService.UpdateProductModelAsync(update.Model, update.Product, tenantId, cancellationToken);
                errors.AddRange(ToErrors(update.Row, response.Errors));
            }
        }

        return errors.Any() ? ProductImportResult.Failed(errors) : ProductImportResult.Success(rows.Count);
    }

    /// <summary>The stored product with the row's fields changed.</summary>
    private static ProductUpdateModel ToUpdateModel(ProductImportRow row, Entities.Product product, string tenantId)
    {
        var model = new ProductUpdateModel
        {
            ProductId = product.ProductId,
            Name = product.Name,
            Description = product.Description,
            FriendlyId = product.FriendlyId,
            ExternalId = product.ExternalId,
            TenantId = tenantId,
            DataEntrySource = product.DataEntrySource,
            SyncDateUtc = product.SyncDateUtc,
            CategoryId = product.CategoryId,
            ModifiedUtcDate = product.ModifiedUtc
        };

        foreach (var field in row.Fields)
        {
            if (field.Definition.IsCustomField)
            {
                model.CustomFieldValues.Add(new AddCustomFieldValueModel { CustomFieldId = field.Definition.CustomFieldId, Value = field.Value });
            }
            else if (field.Definition.FieldKey == "product_internal_name")
            {
                model.Name = field.Value;
            }
            else if (field.Definition.FieldKey == "product_internal_description")
            {
                model.Description = field.Value;
            }
        }

        return model;
    }

    private static IEnumerable<ProductImportValidationError> ToErrors(ProductImportRow row, IEnumerable<string> errors)
    {
        return errors.Select(error => new ProductImportValidationError
        {
            ErrorCode = "ProductNotUpdated",
            Message = $"Product '{row.FriendlyId}': {error}",
            Value = row.FriendlyId,
            RowNumber = row.RowNumber
        });
    }
}
