namespace NortaTro.Enums
{
    /// <summary>
    /// Document type of a report request.
    /// </summary>
    public enum PrintDocumentType
    {
        DeliveryNote = 1,
        ProofOfPerformance = 2,
        Documentation = 3,
        Email = 4
    }
}
