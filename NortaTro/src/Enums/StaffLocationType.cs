namespace NortaTro.Enums
{
    /// <summary>
    /// What a recorded staff location belongs to; stored as its number, the one the transfers re-link the
    /// location's server record id with (TransferDeliveryNote: 2 header, 3 line; TransferProofOfPerformance: 4
    /// header, 5 position, 6 checklist; TransferWage: 1).
    /// </summary>
    public enum StaffLocationType
    {
        DeliveryNote = 2,
        ProofOfPerformance = 4
    }
}
