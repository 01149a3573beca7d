namespace NortaTro.Enums
{
    /// <summary>
    /// What a sync fetches from the server; sent to the server as its number.
    /// </summary>
    public enum SyncType
    {
        SyncAll = 1,
        SyncCommon = 2,
        PoPWages = 3,
        SyncClientsForLogIn = 4,
        SyncStaffsForLogIn = 5,
        GetRecords = 6,
        SyncTeamMember = 7,
        SyncWage = 8,
        SyncArticles = 9,
        SyncAddress = 10,
        SyncDocus = 11,
        SyncNewOrders = 12
    }
}
