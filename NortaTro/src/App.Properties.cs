/*
 * Holds the app's global state in static fields of App and keeps the persisted part in step with
 * Application.Current.Properties. SetProperties is the write path: it updates the dictionary, can
 * also save it to the platform store and to an XML backup, and then calls InitializeProperties so
 * the statics mirror the dictionary again. InitializeProperties adds any missing required keys and
 * reads the other values into fields. SaveAppProperties writes every entry as a key and string
 * pair. Session fields and constants sit outside that cycle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using NortaTro.Models;
using Xamarin.Forms;

namespace NortaTro
{
    /// <summary>
    /// The app's state that the whole project reads: the logged-in staff member, the active
    /// order, the selections that are kept between starts, and the licence flags. Persisted
    /// values live in Application.Current.Properties under the keys given below.
    /// </summary>
    public partial class App : Application
    {
        #region Persisted values
        /// <summary>
        /// Parsed with int.TryParse, so a missing or non-numeric value leaves 0 here.
        /// </summary>
        public static int garrilixStaffId;
        public static int clientId;
        /// <summary>
        /// Kept as text like most persisted values, because Read yields only strings; a stored
        /// value that is not a string reads as null.
        /// </summary>
        public static string isLoggedIn;
        public static string staffName;
        public static string staffNumber;
        public static string staffLoginName;
        public static string staffLoginPassword;
        /// <summary>
        /// InitializeProperties does not read DbPath, so a refresh leaves it as it is.
        /// </summary>
        public static string DbPath;
        /// <summary>
        /// The three active order values fall back to an empty string instead of null; the other
        /// strings stay null when their key is missing.
        /// </summary>
        public static string activeOrderId;
        public static string activeOrderName;
        public static string activeOrderNumber;
        public static string activeTeamGarrilixId;
        public static string dayBeginOrderGarrilixId;
        public static string dayEndOrderGarrilixId;
        public static string pauseOrderGarrilixId;
        public static string selectedCalendarNumberOfWeeks;
        public static string selectedOrderFilterId;
        public static string selectedAppointmentFilterId;
        public static string selectedAppointmentStateFilterId;
        public static string selectedAppointmentTypeFilterGarrilixId;
        public static string selectedAppointmentSortChoiceId;
        public static string selectedOrderSubTypeFilterId;
        public static string selectedOrderSortId;
        /// <summary>
        /// Flags stored as text; StringToBoolConverter maps such text to a bool, and anything
        /// bool.TryParse rejects counts as false.
        /// </summary>
        public static string dashboardWageViewIsList;
        public static string dashboardWageViewIsExtended;
        /// <summary>
        /// Its key comes from nameof, so renaming this field changes the key and leaves the stored
        /// value behind.
        /// </summary>
        public static string wagesDataGridColumnWidths;
        #endregion

        #region Session values
        /// <summary>
        /// InitializeProperties does not touch the fields from here down, so they keep their values
        /// across SetProperties calls and start from their defaults on each launch.
        /// </summary>
        public static string selectedTeamMemberGarrilixId;
        public static string LicenseWage;
        public static string LicenseWageOrder;
        public static string LicenseWagePersonal;
        public static string LicenseDeliveryNote;
        public static string LicenseProofOfPerformance;
        public static string LicenseDocumentation;
        public static string LicenseAppointments;
        public static string LicenseOrderPartialGroups;
        public static int OverviewSelectedTabIndex;
        public static bool? NavigateToRoot;
        public static bool isResuming;
        /// <summary>
        /// The only session flag that starts as true; the others start false, null or 0.
        /// </summary>
        public static bool isFirstStart = true;
        public static bool showAppointmentNotifications;
        /// <summary>
        /// PermissionService.RequestLocationPermission sets this to whether location permission is
        /// granted after each check.
        /// </summary>
        public static bool allowGpsLocation;
        public static bool popWageEditing;
        public static bool mainViewLoadWages;
        public static bool mainViewLoadTeam;
        public static bool mainViewLoadOrders;
        public static bool SyncToIsBusy;
        public static bool SyncFromIsBusy;
        #endregion

        #region Constants
        public static readonly string OverviewDashboardTabIndex = "0";
        public static readonly string OverviewOrderTabIndex = "1";
        public static readonly string OverviewWageAccountTabIndex = "2";
        public static readonly string OverviewCalendarTabIndex = "3";
        public static double pickerWidth = 300;
        /// <summary>
        /// Pictures larger than this many bytes are compressed.
        /// </summary>
        public static int CompressionThreshold = 500000;
        /// <summary>
        /// JPEG quality in percent, 0 to 100, the form the image resizer encodes with; lower gives
        /// smaller, coarser pictures.
        /// </summary>
        public static int CompressionPct = 50;
        /// <summary>
        /// Seconds the connection check waits for the server.
        /// </summary>
        public static int ConnectionTimeout = 10;
        #endregion

        /// <summary>
        /// InitializeProperties gives these keys an empty string, so lookups through the Properties
        /// indexer find them.
        /// </summary>
        private static readonly string[] _requiredKeys = { "kplusconnectorurl", "enable_Logging", "enable_LoggingInfo", "enable_LoggingDebug" };

        /// <summary>
        /// Stores a value in the app properties and, unless save is false, writes them to the
        /// platform store and to AppProperties.xml; then the statics are read again.
        /// </summary>
        public static async Task SetProperties(string key, string value, bool save = true)
        {
            // The value reaches the in-memory dictionary first; with save false, nothing is
            // written to disk here.
            Application.Current.Properties[key] = value;

            if (save)
            {
                await Application.Current.SavePropertiesAsync();
                // Runs after the platform save, so both stores receive the same set of entries.
                SaveAppProperties();
            }

            // Rereads every persisted static, not just the one for key.
            InitializeProperties();
        }

        /// <summary>
        /// Reads the persisted properties into the statics. Keys that other code reads through the
        /// indexer get an empty value when they were never written.
        /// </summary>
        public static void InitializeProperties()
        {
            var properties = Application.Current.Properties;

            foreach (var key in _requiredKeys)
            {
                // Written only when the key is missing, so existing values survive; the seeded
                // keys are persisted with the next save.
                if (!properties.ContainsKey(key))
                    properties[key] = string.Empty;
            }

            // Returns null both for a missing key and for a value that is not a string.
            string Read(string key) => properties.TryGetValue(key, out var value) ? value as string : null;

            // A failed parse writes 0 into the field, so a bad value also clears an earlier id.
            int.TryParse(Read("garrilix_staff_id"), out garrilixStaffId);
            int.TryParse(Read("client_id"), out clientId);
            isLoggedIn = Read("is_LoggedIn");
            staffName = Read("staff_name");
            staffNumber = Read("staff_number");
            staffLoginName = Read("staff_login_name");
            staffLoginPassword = Read("staff_login_password");
            activeOrderId = Read("active_orderid") ?? string.Empty;
            activeOrderName = Read("active_ordername") ?? string.Empty;
            activeOrderNumber = Read("active_ordernumber") ?? string.Empty;
            activeTeamGarrilixId = Read("active_team_garrilix_Id");
            dayBeginOrderGarrilixId = Read("daybeginorderid");
            dayEndOrderGarrilixId = Read("dayendorderid");
            pauseOrderGarrilixId = Read("pauseorderid");
            selectedCalendarNumberOfWeeks = Read("selected_Calendar_Number_Of_Weeks");
            selectedOrderFilterId = Read("selected_Order_Filter_Id");
            selectedAppointmentFilterId = Read("selected_Appointment_Filter_Id");
            selectedAppointmentStateFilterId = Read("selected_Appointment_StateFilter_Id");
            selectedAppointmentTypeFilterGarrilixId = Read("selected_Appointment_TypeFilter_GarrilixId");
            selectedAppointmentSortChoiceId = Read("selected_Appointment_SortChoice_Id");
            selectedOrderSubTypeFilterId = Read("selected_OrderSubTypeFilter_Id");
            selectedOrderSortId = Read("selected_OrderSort_Id");
            dashboardWageViewIsList = Read("dashboard_Wage_View_Is_List");
            dashboardWageViewIsExtended = Read("dashboard_Wage_View_Is_Extended");
            wagesDataGridColumnWidths = Read(nameof(wagesDataGridColumnWidths));
        }

        /// <summary>
        /// Writes the properties to AppProperties.xml, which NavigationService.LoadAppPropertiesFromFile
        /// reads when the platform store lost them.
        /// </summary>
        public static void SaveAppProperties()
        {
            // Values that are not strings become a null Value in the file.
            var items = Application.Current.Properties
                .Select(p => new AppPropertyItem { Key = p.Key, Value = p.Value as string })
                .ToList();
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AppProperties.xml");
            var serializer = new XmlSerializer(typeof(List<AppPropertyItem>));

            // With append set to false, the previous file is overwritten instead of extended.
            using (var writer = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
            {
                serializer.Serialize(writer, items);
            }
        }
    }
}
