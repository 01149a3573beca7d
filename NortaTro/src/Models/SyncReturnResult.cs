/*
 * Collects yes or no flags telling which data areas were modified, covering mobile settings,
 * licences, orders, staff, wages, wage accounts, appointments and teams, plus whether a sync is
 * busy.
 */
using NortaTro.Data.Entities;

namespace NortaTro.Models
{
    public class SyncReturnResult
    {
        public bool MobileSettingsModified { get; set; }
        public bool LicensesModified { get; set; }
        public bool OrdersModified { get; set; }
        public bool StaffsModified { get; set; }
        public bool SyncIsBusy { get; set; }
        public bool WagesModified { get; set; }
        public bool StaffWageAccountModified { get; set; }
        public bool AppointmentsModified { get; set; }
        public bool TeamsModified { get; set; }
    }
}
