/*
 * Base for edit forms whose fields lock when DataEntrySource is Integration.
 */
using PelveTix.PIM.Core.Data;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels;

public class SyncableEntityWithCustomFieldsViewModel : CustomFieldModel
{
    public DataEntrySource DataEntrySource { get; set; }
    /// <summary>
    /// Returns the word readonly for integration data, and otherwise the text null, not a null
    /// reference.
    /// </summary>
    public string ReadOnlyFieldText() =>
        DataEntrySource == DataEntrySource.Integration ? "readonly" : "null";
    public string ReadOnlyFieldClass() =>
        DataEntrySource == DataEntrySource.Integration ? "readonly-field" : "";
    public bool IsReadOnlyField() =>
        DataEntrySource == DataEntrySource.Integration;
}
