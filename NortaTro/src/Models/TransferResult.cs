using System.Collections.Generic;

namespace NortaTro.Models
{
    /// <summary>
    /// Result of a transfer to the server. Check Success first; ErrorString holds the reason when
    /// it fails.
    /// </summary>
    public class TransferResult
    {
        /// <summary>
        /// wird benu ein Login fehlschlägt und man etwas aus der App heraus ändern will
        /// </summary>
        public SyncModel SyncModel { get; set; }

        /// <summary>
        /// Id für die Aktion aus Garrilix
        /// z.B Id des Kundenvorgangs nach dem Erstellen
        /// </summary>
        public int GarrilixId { get; set; }

        public string ErrorString { get; set; }
        public bool Success { get; set; }
        public string DestPath { get; set; }
        public string FileName { get; set; }
        public string GarrilixDocumentNumber { get; set; }

        /// <summary>
        /// DocumentReportUrl replaces ServerUrl and PdfUrl. The Docu fields describe a second
        /// report with its own URL, name and size.
        /// </summary>
        public string DocumentReportUrl { get; set; }
        public string DocumentReportName { get; set; }
        public long DocumentReportSize { get; set; }
        public string DocuReportUrl { get; set; }
        public string DocuReportName { get; set; }
        public long DocuReportSize { get; set; }
        /// <summary>
        /// nicht mehr beniutzen => DocumentReportUrl
        /// </summary>
        public string ServerUrl { get; set; }
        /// <summary>
        /// nicht mehr beniutzen => DocumentReportUrl
        /// </summary>
        public string PdfUrl { get; set; }

        /// <summary>
        /// Address matches returned by a search transfer.
        /// </summary>
        public List<ReducedAddressModel> SearchAddresses { get; set; }
    }
}
