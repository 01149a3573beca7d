namespace NortaTro.Enums
{
    /// <summary>
    /// Kind of an entry in the recently used list; the numbers are the ids of its type filter (FilterItem).
    /// </summary>
    public enum RecentlyUsedItemType
    {
        Wage = 1,
        DeliveryNote = 2,
        ProofOfPerformance = 3,
        Documentation = 4,
        Appointment = 5,
        DocuFile = 6,
        OrderPartialGroup = 7
    }
}
