/*
 * Contract with two calls: one gives an export template's field specs, the other a page of items
 * for a template and a catalog.
 */
using System.Collections.Generic;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.PIM.Core.Models.API;

namespace PelveTix.PIM.Server.Code.ExportTemplates
{
    public interface IExportAPIDataService
    {
        IEnumerable<FieldSpec> GetFieldSpecs(ExportTemplate exportTemplate);

        ExportItemModel GetItems(ExportTemplate exportTemplate, string catalogId, long latestModifiedTick, int page, int take);
    }
}
