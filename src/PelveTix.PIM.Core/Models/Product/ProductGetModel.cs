/*
 * Read model for showing one product: ids, text, data source, sync time, UTC created and modified
 * times, the optional category, and display strings built from those times.
 */
using PelveTix.PIM.Core.Models.Category;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Core.Models.Product
{
    public class ProductGetModel : CustomFieldInDataTableBaseModel
    {

        public string? ProductId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
		public string? ExternalId { get; set; }

        public DataEntrySource DataEntrySource { get; set; }

        public DateTime? SyncDateUtc { get; set; }

        public DateTime CreatedUtc { get; set; }
        public DateTime ModifiedUtc { get; set; }

        public virtual CategoryGetModel? Category { get; set; }

        /// <summary>
        /// The stored UTC time is converted to the host's local time zone and formatted as
        /// year-month-day plus 24-hour hours and minutes, so the text depends on the server's time
        /// zone setting.
        /// </summary>
        public string CreatedDisplayDate => CreatedUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        public string ModifiedDisplayDate => ModifiedUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
    }
}
