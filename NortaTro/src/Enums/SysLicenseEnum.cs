namespace NortaTro.Enums
{
    /// <summary>
    /// Licence ids of the server's StaffLicense rows.
    /// </summary>
    public enum SysLicenseEnum
    {
        WagesStaff = 1,
        WagesOrder = 2,
        DeliveryNotes = 3,
        ProofsOfPerformance = 4,
        Documentation = 5,
        Appointments = 6,
        OrderPartialGroups = 7
    }
}
