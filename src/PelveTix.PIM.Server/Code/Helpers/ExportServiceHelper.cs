/*
 * Turns export template items and custom field definitions or stored values into key/value pairs
 * for export. Flatten walks category trees so that only non-category leaves come out. A leaf's Id
 * can be matched against custom field definitions or per-entity values, and GenerateFieldValue
 * builds the output pair. The output key is resolved in order: the model's own FieldKey, then a
 * string-typed field-key entry in its additional settings, then a caller-supplied fallback. The
 * logger is the only state, and it is used when an additional setting's JSON cannot be read.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PelveTix.Auth.Contract.Models;
using PelveTix.PIM.Core.Models.API;
using PelveTix.Shared.Core.Definitions.CustomFieldDefinitions.BaseClasses;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.Shared.Core.Models.ExportTemplate;

namespace PelveTix.PIM.Server.Code.Helpers;

public class ExportServiceHelper
{
    private readonly ILogger<ExportServiceHelper> _logger;

    public ExportServiceHelper(ILogger<ExportServiceHelper> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Lazily yields non-category items depth-first in input order. Categories themselves are never
    /// yielded, and a category with null or empty Children contributes nothing. Example: [Cat A {X,
    /// Cat B {Y}}, Z] yields X, Y, Z.
    /// </summary>
    public IEnumerable<ExportTemplateJsonItem> Flatten(IEnumerable<ExportTemplateJsonItem> exportTemplateJsonItems)
    {
        foreach (var item in exportTemplateJsonItems)
            if (item.IsCategory)
            {
                if (item.Children != null && item.Children.Count > 0)
                    foreach (var child in Flatten(item.Children))
                        yield return child;
            }
            else
            {
                yield return item;
            }
    }

    public AuthCustomFieldModel GetCustomFieldDefinition(ExportTemplateJsonItem exportTemplateJsonItem, IEnumerable<AuthCustomFieldModel> customFieldValues)
    {
        // Returns the first definition whose CustomFieldId equals the item's Id, or null when none
        // matches. Later duplicates are ignored.
        return customFieldValues.FirstOrDefault(customFieldValue => customFieldValue.CustomFieldId == exportTemplateJsonItem.Id);
    }

    /// <summary>
    ///     Returns the custom field's key if set in custom field additional settings
    /// </summary>
    /// <param name="customFieldModel"></param>
    /// <returns></returns>
    public string? GetCustomFieldFieldKey(AuthCustomFieldModel customFieldModel)
    {
        // Only the first additional-setting entry whose key matches the mandatory field-key
        // setting is used.
        var fieldKeyAdditionalSetting =
            customFieldModel.AdditionalSettings.Items.FirstOrDefault(additionalSetting =>
                additionalSetting.Key == MandatoryBaseClass.FieldKey.Key);
        return GetFieldKeyJsonValue(fieldKeyAdditionalSetting);
    }

    /// <summary>
    ///     Returns the custom field with value's key if set in custom field additional settings
    /// </summary>
    /// <param name="customFieldWithValueModel"></param>
    /// <returns></returns>
    public string? GetCustomFieldFieldKey(CustomFieldWithValueModel customFieldWithValueModel)
    {
        // Same lookup as the definition overload, applied to a field that carries a value.
        var fieldKeyAdditionalSetting =
            customFieldWithValueModel.AdditionalSettings.Items.FirstOrDefault(additionalSetting =>
                additionalSetting.Key == MandatoryBaseClass.FieldKey.Key);
        return GetFieldKeyJsonValue(fieldKeyAdditionalSetting);
    }

    /// <summary>
    ///     Retrieves a CustomFieldWithValueModel from a list based on the provided CustomFieldId and EntityId.
    /// </summary>
    /// <param name="customFieldId">The ID of the custom field to match.</param>
    /// <param name="entityId">The ID of the entity to match.</param>
    /// <param name="customFieldWithValues">The list of CustomFieldWithValueModel objects to search through.</param>
    /// <returns>
    ///     The CustomFieldWithValueModel that matches the specified CustomFieldId and EntityId, or null if no match is
    ///     found.
    /// </returns>
    public CustomFieldWithValueModel GetCustomFieldWithValueByCustomFieldId(string customFieldId, string entityId, List<CustomFieldWithValueModel> customFieldWithValues)
    {
        // An empty custom field id or entity id returns null without scanning the list.
        if (string.IsNullOrEmpty(customFieldId) || string.IsNullOrEmpty(entityId)) return null;

        // Use FirstOrDefault LINQ method to find the first item in the collection that matches the criteria
        return customFieldWithValues.FirstOrDefault(customFieldWithValue =>
            customFieldWithValue.CustomFieldId == customFieldId && customFieldWithValue.EntityId == entityId);
    }

    /// <summary>
    /// Builds the pair from a definition alone, so the value is a type default rather than a stored
    /// value.
    /// </summary>
    public FieldValue GenerateFieldValue(AuthCustomFieldModel customFieldModel, string fallbackFieldKey = "")
    {
        // Key precedence: a non-empty FieldKey wins, then the additional-settings key, then the
        // fallback. Example: with FieldKey "" and no usable setting, a fallback of "col1" gives
        // "col1".
        var fieldValue = new FieldValue
        {
            FieldKey = string.IsNullOrEmpty(customFieldModel.FieldKey) ? GetCustomFieldFieldKey(customFieldModel) ?? fallbackFieldKey : customFieldModel.FieldKey,
            Value = GetDefaultValue(customFieldModel)
        };
        return fieldValue;
    }

    /// <summary>
    /// Builds the pair from a stored value, with the same key precedence as the definition
    /// overload.
    /// </summary>
    public FieldValue GenerateFieldValue(CustomFieldWithValueModel customFieldValueEntityModel, string fallbackFieldKey = "")
    {
        var fieldValue = new FieldValue
        {
            FieldKey = string.IsNullOrEmpty(customFieldValueEntityModel.FieldKey) ? GetCustomFieldFieldKey(customFieldValueEntityModel) ?? fallbackFieldKey : customFieldValueEntityModel.FieldKey,
            Value = GetValue(customFieldValueEntityModel)
        };
        return fieldValue;
    }

    private object GetValue(CustomFieldWithValueModel customFieldValueEntityModel)
    {
        // Picks the typed property that matches DataType. Date and DateTime both read
        // DateTimeValue, a null Bool becomes false, and any other type gives null.
        return customFieldValueEntityModel.DataType switch
        {
            Auth.Contract.Types.CustomFieldDataType.String => customFieldValueEntityModel.StringValue!,
            Auth.Contract.Types.CustomFieldDataType.Int => customFieldValueEntityModel.IntValue!,
            Auth.Contract.Types.CustomFieldDataType.Decimal => customFieldValueEntityModel.DecimalValue!,
            Auth.Contract.Types.CustomFieldDataType.DateTime => customFieldValueEntityModel.DateTimeValue!,
            Auth.Contract.Types.CustomFieldDataType.Bool => customFieldValueEntityModel.BoolValue!.GetValueOrDefault(),
            Auth.Contract.Types.CustomFieldDataType.TimeSpan => customFieldValueEntityModel.TimeSpanValue!,
            Auth.Contract.Types.CustomFieldDataType.Date => customFieldValueEntityModel.DateTimeValue!,
            _ => null
        };
    }

    private object? GetDefaultValue(AuthCustomFieldModel customFieldModel)
    {
        // Only Bool fields get a non-null default (false); every other type defaults to null.
        if (customFieldModel.DataType == Auth.Contract.Types.CustomFieldDataType.Bool) return false;
        return null;
    }

    /// <summary>
    /// Reads a field key from a setting only when the setting is declared as a string type and its
    /// JSON text is a quoted literal. Anything else yields null instead of throwing.
    /// </summary>
    private string? GetFieldKeyJsonValue(AuthCustomFieldAdditionalSettingsItem? additionalSettingFieldKey)
    {
        if (additionalSettingFieldKey is null) return null;

        // A prefix check on the assembly-qualified type name, so "System.String, ..." forms match.
        // A null type name counts as not a string.
        var isString = additionalSettingFieldKey.AssemblyQualifiedValueName?.StartsWith("System.String", StringComparison.Ordinal) ?? false;
        if (!isString) return null;
        // Rejects numbers, objects and arrays before deserializing, so only quoted text such as
        // "\"sku\"" reaches JsonConvert.
        var valueIsStringLiteral = IsJsonStringLiteral(additionalSettingFieldKey.JsonValue);
        if (!valueIsStringLiteral) return null;

        try
        {
            // Deserializing removes the quotes and resolves escapes, so "\"sku\"" becomes sku.
            return JsonConvert.DeserializeObject<string>(additionalSettingFieldKey.JsonValue);
        }
        catch (JsonReaderException ex)
        {
            // Malformed content, such as a broken escape inside the quotes, is logged and treated
            // as no key.
            _logger.LogError(ex, "Invalid JSON for string: {Json}", additionalSettingFieldKey.JsonValue);
            return null;
        }
        catch (JsonSerializationException ex)
        {
            // Logged and treated as no key, the same as the reader failure above.
            _logger.LogError(ex, "Failed to deserialize string from JSON: {Json}", additionalSettingFieldKey.JsonValue);
            return null;
        }
    }

    /// <summary>
    /// A shape check only: the trimmed text must start and end with a double quote. Whether the
    /// inside is valid is left to the deserializer.
    /// </summary>
    private static bool IsJsonStringLiteral(string? jsonString)
    {
        if (string.IsNullOrEmpty(jsonString))
            return false;

        jsonString = jsonString.Trim();

        // A single quote character would pass the first/last test on its own, so at least two
        // characters are required.
        if (jsonString.Length < 2)
            return false;

        return jsonString[0] == '"' && jsonString[^1] == '"';
    }

    /// <summary>
    /// Turns JSON-array text into a comma-joined list for export. Other text is returned trimmed,
    /// and null or whitespace is returned unchanged. Example: "[\"red\", 2]" becomes "red,2".
    /// </summary>
    public string? NormalizeFieldValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return value;

        value = value.Trim();

        // Check if it looks like a JSON array
        if (!value.StartsWith("[") || !value.EndsWith("]"))
            return value;

        // Text that looks like an array but fails to parse falls back to the trimmed input instead
        // of throwing.
        try
        {
            var itemList = JsonConvert.DeserializeObject<List<object?>>(value);
            if (itemList == null)
                return value;

            // Null elements become empty strings, so "[\"a\",null]" yields "a,".
            return string.Join(",", itemList.Select(x => x?.ToString() ?? string.Empty));
        }
        catch
        {
            return value;
        }
    }

    /// <summary>
    ///     Tries to get field key and sets if IsDropdown to true for given custom field id
    /// </summary>
    /// <param name="customFields"></param>
    /// <param name="customFieldId"></param>
    /// <param name="fieldKey"></param>
    /// <param name="isDropdownField"></param>
    public void ApplyCustomFieldInfo(IEnumerable<AuthCustomFieldModel> customFields, string customFieldId, ref string? fieldKey, ref bool isDropdownField)
    {
        // Only the first field with a matching id is considered. With no match, both ref values
        // stay as passed in.
        var customField = customFields.FirstOrDefault(x => x.CustomFieldId == customFieldId);

        if (customField == null) return;

        // A key already supplied by the caller is kept. The field's own key is taken only when the
        // field is not read-only.
        if (string.IsNullOrEmpty(fieldKey) && !string.IsNullOrEmpty(customField.FieldKey) && customField.ReadOnly == false) fieldKey = customField.FieldKey;

        // Only list types set the flag, and it is never reset to false, so a true passed in stays
        // true.
        if (customField.FieldType == Auth.Contract.Types.CustomFieldType.ListSingle || customField.FieldType == Auth.Contract.Types.CustomFieldType.ListMultiple) isDropdownField = true;
    }
}
