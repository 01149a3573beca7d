namespace NortaTro.Enums
{
    /// <summary>
    /// Why an order is put on the recent orders list; stored as its name.
    /// </summary>
    public enum RecentOrderUpdateReason
    {
        DeliveryNote
    }
}
