namespace PelveTix.PIM.Core.Data
{
    /// <summary>
    /// Where a row came from. The values are stored: Exterminate keeps the Demo rows by the value
    /// '1'.
    /// </summary>
    public enum DataEntrySource
    {
        Manual = 0,
        Demo = 1,
        /// <summary>ERP sync: the row's relations are changed by the sync only.</summary>
        System = 2,
        /// <summary>An integration: the row's fields are read-only in the forms.</summary>
        Integration = 3,
        TenantMigration = 4
    }
}
