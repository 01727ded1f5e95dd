/*
 * Holds two shared static strings for product exports, an identifier and a user-name key; neither
 * is read by the category export service above.
 */
using Newtonsoft.Json;
using PelveTix.Auth.Contract.Models;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.API;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.Shared.Core.Models.ExportTemplate;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Services.ExportTemplate;

namespace PelveTix.PIM.Server.Code.ExportTemplates;

public class ProductExportTemplateHelper
{
    public static string Id = "ProductExportServiceId";
    public static string UserNameKey = "ProductUserNameKey";
}
