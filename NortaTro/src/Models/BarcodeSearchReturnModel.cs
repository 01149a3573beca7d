namespace NortaTro.Models
{
    /// <summary>
    /// Server reply to a barcode search, read from the XML in BarcodeSearchModel.ReturnMessage.
    /// OrderId is the server id of the order found; Success is set by the app from the transfer.
    /// </summary>
    public class BarcodeSearchReturnModel
    {
        public int OrderId { get; set; }
        public string Error { get; set; }
        public string Info { get; set; }
        public bool Success { get; set; }
    }
}
