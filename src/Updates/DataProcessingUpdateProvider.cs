using Norrovia.Updates;
using System.Collections.Generic;
using System.Web;

namespace Norrovia.DataProcessing.Updates
{
    /// <summary>
    /// Create DataProcessing tables in the database, if not exists.
    /// </summary>
    public class DataProcessingUpdateProvider : UpdateProvider
    {
        public override IEnumerable<Update> GetUpdates()
        {
            // The count query checks for the DataProcessingActivity table, so table creation runs
            // only when that table is missing.
            return new List<Update>() { 
                SqlUpdate.InitializeDatabase(this, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'DataProcessingActivity'")
            };
        }
    }
}
