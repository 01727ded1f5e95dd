/*
 * Runs a whole product import for a tenant. It loads the schema, reads the workbook, looks up
 * which of the sheet's product ids already exist, and validates with every rule. Only when no
 * error was found are the rows mapped and handed to the importer. Validation errors come back as a
 * failed result without the importer being called. An unreadable workbook surfaces as the
 * InvalidDataException the reader throws.
 */
using Microsoft.EntityFrameworkCore;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Importers;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Mappers;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Validators;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Services;

public class ProductImportService
{

    private readonly ExcelProductImportReader _reader;
    private readonly ProductImportMapper _mapper;
    private readonly IProductImportImporter _importer;

    private readonly IProductImportExportFieldSchemaService _productImportExportFieldSchemaService;
    private readonly IPIMStorage _storage;

    public ProductImportService(ExcelProductImportReader reader, ProductImportMapper mapper, IProductImportImporter importer, IProductImportExportFieldSchemaService productImportExportFieldSchemaService, IPIMStorage storage)
    {
        _reader = reader;
        _mapper = mapper;
        _importer = importer;
        _productImportExportFieldSchemaService = productImportExportFieldSchemaService;
        _storage = storage;
    }
    public async Task<ProductImportResult> ImportAsync(Stream excelStream, string tenantId, CancellationToken cancellationToken = default)
    {
        var schemaDefinition = _productImportExportFieldSchemaService.GetSchema(tenantId);

        // The schema must be loaded before reading, because multi-dropdown normalisation happens
        // inside the reader.
        var readResult = _reader.Read(excelStream, schemaDefinition);

        // ExistingProductIds is filled before the validator is built, because its rules read it
        // from this shared context.
        var context = new ProductImportValidationContext()
        {
            ReadResult = readResult,
            SchemaDefinition = schemaDefinition,
            ExistingProductIds = await GetExistingProductIds(readResult, tenantId, cancellationToken)
        };

        var validator =
            new ProductImportValidator(context);
        var validationResult = validator.Run();
        // A single error from any rule stops the import for all rows.
        if (!validationResult.IsValid)
        {
            return ProductImportResult.Failed(
                validationResult.Errors);
        }

        var mappedRows = _mapper.Map(
            readResult,
            schemaDefinition);

        return await _importer.ImportAsync(mappedRows, tenantId, cancellationToken);
    }

    private async Task<HashSet<string>> GetExistingProductIds(ExcelImportReadResult readResult, string tenantId, CancellationToken cancellationToken = default)
    {
        // Collects each row's trimmed, non-blank id once, ignoring letter case, so the query
        // receives a distinct list.
        var productIdsFromExcel = readResult.Rows.Select(row =>
        {
            var productInternalId =
                row.Cells.FirstOrDefault(x =>
                    string.Equals(
                        x.FieldKey,
                        "product_internal_id",
                        StringComparison.OrdinalIgnoreCase))?.Value?.Trim();

            return productInternalId;
        }).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // Matches only non-deleted products of this tenant; EF Core turns the list Contains into
        // an IN condition. The returned set compares without case, so rules can look up sheet ids
        // in any letter case.
        return (await _storage.Products
            .Where(x =>
                x.TenantId == tenantId &&
                x.DeletedUtc == null &&
                productIdsFromExcel.Contains(x.FriendlyId))
            .Select(x => x.FriendlyId)
            .ToListAsync(cancellationToken))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }
}
