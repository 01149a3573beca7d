namespace NortaTro.Enums
{
    /// <summary>
    /// Document type of an e-mail, an activity or a report; sent to the server as its number.
    /// </summary>
    public enum BaseDocumentType
    {
        DeliveryNote = 1,
        ProofOfPerformance = 2,
        Documentation = 3,
        OutgoingEmail = 4
    }
}
