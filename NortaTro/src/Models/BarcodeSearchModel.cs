namespace NortaTro.Models
{
    /// <summary>
    /// Barcode lookup sent to /api/BarcodeSearch. The server answers with the same model and puts
    /// its XML reply into ReturnMessage.
    /// </summary>
    public class BarcodeSearchModel
    {
        public int ClientId { get; set; }
        public int StaffId { get; set; }
        public string Barcode { get; set; }
        /// <summary>
        /// What is searched, e.g. "order".
        /// </summary>
        public string ScanType { get; set; }
        public string ReturnMessage { get; set; }
    }
}
