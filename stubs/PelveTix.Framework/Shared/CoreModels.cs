// Stand-in for the maker's framework (shared models and definitions the PIM module names); not the real framework.
using PelveTix.Auth.Contract.Types;
using PelveTix.Shared.Core.Types;

namespace PelveTix.Shared.Core.Models
{
    /// <summary>Outcome of a write: the entity it concerns and the errors that stopped it.</summary>
    public class ServerResponse
    {
        public string EntityId { get; set; }
        public List<string> Errors { get; set; } = new();
        public bool IsSuccess => !Errors.Any();

        public static ServerResponse WithError(string error)
        {
            var response = new ServerResponse();
            response.Errors.Add(error);
            return response;
        }
    }
}

namespace PelveTix.Shared.Core.Models.CustomField
{
    /// <summary>A custom field value as a form posts it: the field and its value as text.</summary>
    public class AddCustomFieldValueModel
    {
        public string CustomFieldId { get; set; }
        public string Value { get; set; }
    }

    /// <summary>Base of forms that carry the custom fields of one custom field entity.</summary>
    public class CustomFieldModel
    {
        public string CustomFieldEntityId { get; set; }
        public List<AddCustomFieldValueModel> CustomFieldValues { get; set; } = new();
    }

    /// <summary>Base of list and get models whose custom field values show in data tables.</summary>
    public class CustomFieldInDataTableBaseModel
    {
    }

    public class CustomFieldWithValueModel
    {
        public string CustomFieldId { get; set; }
        public string EntityId { get; set; }
        public string FieldKey { get; set; }
        public CustomFieldDataType DataType { get; set; }
        public PelveTix.Auth.Contract.Models.AuthCustomFieldAdditionalSettings AdditionalSettings { get; set; } = new();
        public string StringValue { get; set; }
        public int? IntValue { get; set; }
        public decimal? DecimalValue { get; set; }
        public DateTime? DateTimeValue { get; set; }
        public bool? BoolValue { get; set; }
        public TimeSpan? TimeSpanValue { get; set; }
    }

    public class CustomFieldWithStringValueModel
    {
        public string CustomFieldId { get; set; }
        public string EntityId { get; set; }
        public string Value { get; set; }
    }
}

namespace PelveTix.Shared.Core.Models.ExportTemplate
{
    public enum ExportTemplateEntityPropertyType
    {
        Unknown,
        String
    }

    /// <summary>A field an export service offers for a template.</summary>
    public class ExportTemplateEntityProperty
    {
        public ExportTemplateEntityProperty(string id, string name, int sortOrder,
            ExportTemplateEntityPropertyType type = ExportTemplateEntityPropertyType.Unknown, bool isCustomField = true, bool isOwnEntityProperty = true)
        {
            Id = id;
            Name = name;
            SortOrder = sortOrder;
            Type = type;
            IsCustomField = isCustomField;
            IsOwnEntityProperty = isOwnEntityProperty;
        }

        public string Id { get; }
        public string Name { get; }
        public int SortOrder { get; }
        public ExportTemplateEntityPropertyType Type { get; }
        public bool IsCustomField { get; }
        /// <summary>False for fields of a related entity, such as a product's category.</summary>
        public bool IsOwnEntityProperty { get; }
    }

    /// <summary>One column of exported data: a property and one value per exported entity.</summary>
    public class ExportTemplateDataItem
    {
        public string PropertyId { get; set; }
        /// <summary>The key the column is exported under; the property id when none is set.</summary>
        public string FieldKey { get; set; }
        public List<string> Values { get; set; } = new();
    }

    /// <summary>An entry of a template's PropertiesReadableJson: a field, or a category grouping fields.</summary>
    public class ExportTemplateJsonItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsCategory { get; set; }
        public bool IsCustomField { get; set; }
        public List<ExportTemplateJsonItem> Children { get; set; }
    }
}

namespace PelveTix.Shared.Core.Models.FileAttachment
{
    public class DisplayTooltipSettings
    {
        public string[] HtmlTitleDefinitions { get; set; }
    }

    public class FileAttachmentComponentSettings
    {
        public FileAttachmentGroupTypeEnum GroupType { get; set; }
        public FileAttachmentListTypeEnum ListType { get; set; }
        public bool ActivateFileFilters { get; set; }
        public DisplayTooltipSettings DisplayTooltipSettings { get; set; }
    }
}

namespace PelveTix.Shared.Core.Models.CustomFieldFileTransformation
{
    public class CustomFieldEntityFileTransformationItem
    {
        public string CustomFieldEntityId { get; set; }
        public string FileTransformationName { get; set; }
    }
}

namespace PelveTix.Shared.Core.Types
{
    public enum CrudMode
    {
        Add,
        /// <summary>The given fields' values replace the stored ones.</summary>
        Update,
        /// <summary>The given fields' values replace the stored ones or are added.</summary>
        Upsert
    }

    public enum SharedSettingActionType
    {
        /// <summary>Stored only when the setting has no value yet.</summary>
        Add,
        /// <summary>Stored over any value the setting has.</summary>
        Update
    }

    public enum FileAttachmentGroupTypeEnum
    {
        None,
        FileStorageType
    }

    public enum FileAttachmentListTypeEnum
    {
        List,
        Tooltip
    }
}

namespace PelveTix.Shared.Core.Definitions
{
    /// <summary>A named setting with an example of its value.</summary>
    public class SharedSettingDefinition
    {
        public SharedSettingDefinition(string key, object exampleValue = null)
        {
            Key = key;
            ExampleValue = exampleValue;
        }

        public string Key { get; }
        public object ExampleValue { get; }
    }

    public static class SharedSettingsDefinition
    {
        public static class Theme
        {
            public static readonly SharedSettingDefinition MenuBackgroundColor = new("Theme.MenuBackgroundColor", "#2F4050");
            public static readonly SharedSettingDefinition MenuLogoTypePath = new("Theme.MenuLogoTypePath", "");
            public static readonly SharedSettingDefinition MenuSystemName = new("Theme.MenuSystemName", "PIM");
        }

        public static class Feature
        {
            public static readonly SharedSettingDefinition FileStorageAttachmentComponentSettings = new("Feature.FileStorageAttachmentComponentSettings");
        }
    }
}

namespace PelveTix.Shared.Core.Definitions.CustomFieldDefinitions.BaseClasses
{
    /// <summary>Additional settings every custom field may carry.</summary>
    public static class MandatoryBaseClass
    {
        public static readonly PelveTix.Shared.Core.Definitions.SharedSettingDefinition FieldKey = new("FieldKey");
    }
}
