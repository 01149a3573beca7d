namespace NortaTro.Models
{
    /// <summary>
    /// Result of a PDF creation on the server (TransferCreatePdf.CreateNewPdf). Filename is the
    /// URL or path of the created report, GarrilixFileName its name on the server and
    /// DocumentReportSize its size in bytes. ErrorMessage stays empty on success.
    /// </summary>
    public class DocumentFileModel
    {
        public int ClientId { get; set; }
        public int DocuId { get; set; }
        public int GarrilixDocuId { get; set; }
        public string Filename { get; set; }
        public string GarrilixFileName { get; set; }
        public long DocumentReportSize { get; set; }
        public string ErrorMessage { get; set; }
    }
}
