/*
 * Works out which licensed features are active today and publishes each as a "True" or "False"
 * string on static App properties. InitializeLicenses loads every StaffLicense row once, asks
 * GetValidLicenseState about each feature in turn, and only then assigns the App values. The
 * combined wage flag is derived from the two wage licenses.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    public class LicenseDataService : BaseDataService
    {
        public LicenseDataService(LogService logService, IDbService dbService) : base(logService, dbService)
        {
        }

        /// <summary>
        /// Any failure while reading or evaluating is logged, not rethrown, so the App license
        /// values keep whatever they held before the call.
        /// </summary>
        public async Task InitializeLicenses()
        {
            try
            {
                var licenses = await _dbService.GetDbTable<StaffLicense>();

                var wagesOrder = GetValidLicenseState(licenses, SysLicenseEnum.WagesOrder);
                var wagesStaff = GetValidLicenseState(licenses, SysLicenseEnum.WagesStaff);
                var deliveryNotes = GetValidLicenseState(licenses, SysLicenseEnum.DeliveryNotes);
                var proofOfPerformance = GetValidLicenseState(licenses, SysLicenseEnum.ProofsOfPerformance);
                var documentation = GetValidLicenseState(licenses, SysLicenseEnum.Documentation);
                var appointments = GetValidLicenseState(licenses, SysLicenseEnum.Appointments);
                var orderPartialGroups = GetValidLicenseState(licenses, SysLicenseEnum.OrderPartialGroups);

                bool wage;

                // Wage is on when at least one wage license is active, e.g. WagesOrder true and
                // WagesStaff false gives "True".
                if (wagesStaff || wagesOrder)
                    wage = true;
                else
                    wage = false;

                // bool.ToString yields "True" or "False", so these App properties hold those
                // strings.
                App.LicenseWageOrder = wagesOrder.ToString();
                App.LicenseWagePersonal = wagesStaff.ToString();
                App.LicenseDeliveryNote = deliveryNotes.ToString();
                App.LicenseProofOfPerformance = proofOfPerformance.ToString();
                App.LicenseDocumentation = documentation.ToString();
                App.LicenseAppointments = appointments.ToString();
                App.LicenseOrderPartialGroups = orderPartialGroups.ToString();
                App.LicenseWage = wage.ToString();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// A feature counts as licensed if any matching row is marked Valid and covers today.
        /// </summary>
        private bool GetValidLicenseState(System.Collections.Generic.List<StaffLicense> staffLicenses, SysLicenseEnum sysLicense)
        {
            // Rows are matched by comparing LicenseId with the enum's integer value.
            var licenses = staffLicenses.Where(i => i.LicenseId == (int)sysLicense && i.Valid).ToList();

            if (licenses != null)
            {
                foreach (var license in licenses)
                {
                    // Both bounds are inclusive, so a license ending today still counts for the
                    // whole day.
                    if (DateTime.Today >= license.ValidSince && DateTime.Today <= license.ValidUntil)
                        return true;
                }

                return false;
            }
            else
            {
                return false;
            }
        }
    }
}
