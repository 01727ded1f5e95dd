/*
 * Contract that returns a ProductFieldSchema for a given tenant id.
 */
using PelveTix.PIM.Core.Data.InMemory;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

public interface IProductImportExportFieldSchemaService
{
    ProductFieldSchema GetSchema(string tenantId);
}
