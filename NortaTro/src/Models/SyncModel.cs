using System;
using System.Collections.Generic;

namespace NortaTro.Models
{
    // Klasse wird in Application.Current.Properties["SyncList"] gespeichert. => NortaTro.Services.Converters.ConverterTableDefinitionToCls.cs ## csFileContent.AppendLine("[Serializable]");
    /// <summary>
    /// Enthält alle wichtigen Informationen zum Synchronisieren z.B 
    /// </summary>
    public class SyncModel
    {
        public int Id { get; set; }

        public int ClientId { get; set; }

        /// <summary>
        /// str_WM_02v60
        /// </summary>
        public string DatabaseSchema { get; set; }

        /// <summary>
        /// Beinhaltet SyncList als JSON String inkl. DatabaseSchema
        /// </summary>
        public string TablesWithGarrilixId { get; set; }
        /// <summary>
        /// Counterpart of TablesWithGarrilixId for tables without a server id column.
        /// </summary>
        public string TablesWithoutGarrilixId { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Beinhaltet alle Tabellen des Schemas mit zusätzlichen Informationen -- csSyncList
        /// </summary>
        public List<KpmFunction_GetSyncList_Result> SyncList { get; set; }
    }
}
