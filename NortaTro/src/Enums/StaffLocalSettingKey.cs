namespace NortaTro.Enums
{
    /// <summary>
    /// Key of a staff member's local setting; stored as its name.
    /// </summary>
    public enum StaffLocalSettingKey
    {
        AppProperties,
        FavoriteOrders,
        RecentOrders,
        TextBlocks
    }
}
