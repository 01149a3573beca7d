namespace NortaTro.Enums
{
    /// <summary>
    /// Kind of an entry in the recently used list.
    /// </summary>
    public enum RecentlyUsedItemType
    {
        Wage,
        DeliveryNote,
        ProofOfPerformance,
        Documentation,
        DocuFile,
        Appointment,
        OrderPartialGroup
    }
}
