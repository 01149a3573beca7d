namespace NortaTro.Enums
{
    /// <summary>
    /// What a recorded staff location belongs to; stored as its number.
    /// </summary>
    public enum StaffLocationType
    {
        DeliveryNote = 1,
        ProofOfPerformance = 2
    }
}
