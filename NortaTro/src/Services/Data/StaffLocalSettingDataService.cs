/*
 * Backs up staff-specific device state into StaffLocalSetting rows and restores it later.
 * SaveStaffLocalSettings gathers favorite order ids, recent orders, a fixed set of Xamarin.Forms
 * application properties and custom text blocks. It serializes each into the Data text of a row
 * keyed by an enum name and hands each row to SaveStaffLocalSettingToDb, which writes it and
 * queues a TransferStack entry. LoadStaffLocalSettings reads the rows back, parses each by key and
 * restores data only where the device currently has none, with RestoreAppProperty applying single
 * properties. Exceptions are logged through _logService and not rethrown.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace NortaTro.Services.Data
{

    /// <summary>
    /// Works on the shared database and log service from BaseDataService and uses its _clientId and
    /// _garrilixStaffId to stamp new rows and transfer entries.
    /// </summary>
    public class StaffLocalSettingDataService : BaseDataService
    {
        /// <summary>
        /// Resolves the logged-in staff record so new setting rows can carry its Id.
        /// </summary>
        private StaffDataService _staffDataService { get; }
        /// <summary>
        /// Used only when restoring the active order number, to look the order up by its document
        /// number.
        /// </summary>
        private GetOrderDataService _getOrderDataService { get; }

        /// <summary>
        /// Both data services are stored for later calls; nothing is loaded here.
        /// </summary>
        public StaffLocalSettingDataService(LogService logService, IDbService dbService, StaffDataService staffDataService, GetOrderDataService getOrderDataService) : base(logService, dbService)
        {
            _staffDataService = staffDataService;
            _getOrderDataService = getOrderDataService;
        }

        /// <summary>
        /// Returns the first StaffLocalSetting whose Key1 equals the enum name, matching on Key1
        /// alone, or null when no row exists or the query throws.
        /// </summary>
        public async System.Threading.Tasks.Task<StaffLocalSetting> GetStaffLocalSettingByKey(StaffLocalSettingKey key1)
        {
            try
            {
                // Enum ToString gives the member name, e.g. RecentOrders gives "RecentOrders", the
                // same text that Save writes into Key1 and that Load compares with nameof.
                string keyName = key1.ToString();
                StaffLocalSetting matchingEntity = await _dbService.AttemptAndRetry(()
                    => this.database.Table<StaffLocalSetting>()
                    .Where(i => i.Key1 == keyName)
                    .FirstOrDefaultAsync(), 10);

                return matchingEntity;
            }
            catch (Exception ex) { await _logService.WriteLogAsync(ex); }
            // Reached only after an exception has been logged, so callers see the same null as for
            // a missing row and build a fresh setting.
            return null;
        }

        /// <summary>
        /// Collects the current local settings and saves each of them in db and transfer stack.
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task SaveStaffLocalSettings()
        {
            try
            {
                // A missing or unparsable flag leaves value false, e.g. null or "yes" gives false
                // and only "True"/"true" continues, so nothing is saved while logged out.
                bool.TryParse(App.isLoggedIn, out bool value);
                if (!value) { return; }

                // Without a matching staff record no rows can be stamped with a StaffId, so the
                // save is skipped.
                var staff = await _staffDataService.GetStaffByGarrilixIdAsync(this._garrilixStaffId);
                if (staff == null) { return; }

                /*get current local settings*/
                List<StaffLocalSetting> settings = new List<StaffLocalSetting>();

                // Only orders currently flagged as favorite are collected; their ids become the
                // FavoriteOrders data.
                List<Order> favorites = await _dbService.AttemptAndRetry<List<Order>>(()
                    => this.database.Table<Order>()
                        .Where(i => i.IsFavorite)
                        .ToListAsync(), 10);

                // An existing row is reused so it keeps its Id and is later updated; a null result
                // leads to a new row with Id 0, which is inserted.
                StaffLocalSetting setting = await GetStaffLocalSettingByKey(key1: StaffLocalSettingKey.FavoriteOrders);
                if (setting == null)
                {
                    setting = new StaffLocalSetting
                    {
                        ClientId = _clientId,
                        Created = DateTime.Now,
                        CreateUserId = _garrilixStaffId,
                        Deleted = false,
                        GarrilixStaffId = _garrilixStaffId,
                        StaffId = staff.Id,
                        Valid = true,
                        Visible = true,
                        Key1 = StaffLocalSettingKey.FavoriteOrders.ToString()
                    };
                }
                // Favorites with GarrilixIds 12 and 45 give "12,45"; no favorites give an empty
                // string, which Load later skips.
                setting.Data = string.Join(",", favorites.Select(i => i.GarrilixId).ToArray());
                settings.Add(setting);

                // All recent orders are taken, with no filter, and stored as one XML document.
                List<RecentOrder> recentOrders = await _dbService.AttemptAndRetry<List<RecentOrder>>(()
                    => this.database.Table<RecentOrder>()
                        .ToListAsync(), 10);

                setting = await GetStaffLocalSettingByKey(key1: StaffLocalSettingKey.RecentOrders);
                if (setting == null)
                {
                    setting = new StaffLocalSetting
                    {
                        ClientId = _clientId,
                        Created = DateTime.Now,
                        CreateUserId = _garrilixStaffId,
                        Deleted = false,
                        GarrilixStaffId = _garrilixStaffId,
                        StaffId = staff.Id,
                        Valid = true,
                        Visible = true,
                        Key1 = StaffLocalSettingKey.RecentOrders.ToString()
                    };
                }
                // Serializer for the whole list, so Load must deserialize with the same
                // List<RecentOrder> type.
                XmlSerializer ser = new XmlSerializer(typeof(List<RecentOrder>));

                /*Using StringWriter, the serialized object is written as a string.*/
                using (StringWriter writer = new StringWriter())
                {
                    // An empty table stores an empty string instead of an empty XML list, and Load
                    // skips empty Data entirely.
                    if (recentOrders.Count > 0)
                    {
                        using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(writer))
                        {
                            /*Serialization of the orders.*/
                            ser.Serialize(xmlWriter, recentOrders);
                            setting.Data = writer.ToString();
                        }

                    }
                    else
                    {
                        setting.Data = string.Empty;
                    }
                }
                settings.Add(setting);

                // The live Xamarin.Forms property dictionary is read at save time, so values set
                // in this session are included.
                IDictionary<string, object> application_Properties = Application.Current.Properties;
                setting = await GetStaffLocalSettingByKey(key1: StaffLocalSettingKey.AppProperties);
                if (setting == null)
                {
                    setting = new StaffLocalSetting
                    {
                        ClientId = _clientId,
                        Created = DateTime.Now,
                        CreateUserId = _garrilixStaffId,
                        Deleted = false,
                        GarrilixStaffId = _garrilixStaffId,
                        StaffId = staff.Id,
                        Valid = true,
                        Visible = true,
                        Key1 = StaffLocalSettingKey.AppProperties.ToString()
                    };
                }
                // Only the keys listed below are copied; every other application property is left
                // out of the backup.
                List<StaffLocalSettingAppProperty> appProperties = new List<StaffLocalSettingAppProperty>();
                foreach (KeyValuePair<string, object> prop in application_Properties)
                {
                    if (prop.Key == "active_team_garrilix_Id" ||
                        prop.Key == "selected_Appointment_Filter_Id" ||
                        prop.Key == "selected_Appointment_StateFilter_Id" ||
                        prop.Key == "selected_Appointment_TypeFilter_GarrilixId" ||
                        prop.Key == "selected_Appointment_SortChoice_Id" ||
                        prop.Key == "selected_OrderSubTypeFilter_Id" ||
                        prop.Key == "selected_OrderSort_Id" ||
                        prop.Key == "dashboard_Wage_View_Is_List" ||
                        prop.Key == "dashboard_Wage_View_Is_Extended" ||
                        prop.Key == "active_ordernumber")
                    {
                        // Empty values are not stored, so on restore they cannot overwrite
                        // anything.
                        if (!string.IsNullOrEmpty(prop.Value.ToString()))
                        {
                            appProperties.Add(new StaffLocalSettingAppProperty
                            {
                                Key = prop.Key,
                                Value = prop.Value.ToString()
                            });
                        }
                    }
                }
                // The serialized type must match the List<StaffLocalSettingAppProperty> used when
                // the AppProperties row is read back.
                ser = new XmlSerializer(typeof(List<StaffLocalSettingAppProperty>));

                /*Using StringWriter, the serialized object is written as a string.*/
                using (StringWriter writer = new StringWriter())
                {
                    if (appProperties.Count > 0)
                    {
                        using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(writer))
                        {
                            /*Serialization of the app properties.*/
                            ser.Serialize(xmlWriter, appProperties);
                            setting.Data = writer.ToString();
                        }
                    }
                    else
                    {
                        setting.Data = string.Empty;
                    }
                }
                settings.Add(setting);

                // All custom text blocks are backed up as one XML list, in the same way as recent
                // orders.
                List<CustomTextBlock> textBlocks = await _dbService.AttemptAndRetry<List<CustomTextBlock>>(()
                    => this.database.Table<CustomTextBlock>()
                        .ToListAsync(), 10);

                setting = await GetStaffLocalSettingByKey(key1: StaffLocalSettingKey.TextBlocks);
                if (setting == null)
                {
                    setting = new StaffLocalSetting
                    {
                        ClientId = _clientId,
                        Created = DateTime.Now,
                        CreateUserId = _garrilixStaffId,
                        Deleted = false,
                        GarrilixStaffId = _garrilixStaffId,
                        StaffId = (await _staffDataService.GetStaffByGarrilixIdAsync(garrilixStaffId: this._garrilixStaffId)).Id,
                        Valid = true,
                        Visible = true,
                        Key1 = StaffLocalSettingKey.TextBlocks.ToString()
                    };
                }
                ser = new XmlSerializer(typeof(List<CustomTextBlock>));

                /*Using StringWriter, the serialized object is written as a string.*/
                using (StringWriter writer = new StringWriter())
                {
                    if (textBlocks.Count > 0)
                    {
                        using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(writer))
                        {
                            /*Serialization of the text blocks.*/
                            ser.Serialize(xmlWriter, textBlocks);
                            setting.Data = writer.ToString();
                        }

                    }
                    else
                    {
                        setting.Data = string.Empty;
                    }
                }
                // The four rows are added in a fixed order: FavoriteOrders, RecentOrders,
                // AppProperties, TextBlocks.
                settings.Add(setting);

                /*Save each setting in db and transfer stack from localSetting type*/
                foreach (StaffLocalSetting localSetting in settings)
                {
                    // Writing starts only after all four rows are built, so an exception while
                    // collecting or serializing any of them ends the method before any row is
                    // saved. SaveStaffLocalSettingToDb catches its own errors, so one failing row
                    // does not stop the rest.
                    await SaveStaffLocalSettingToDb(localSetting);
                }
            }
            catch (Exception ex) { await _logService.WriteLogAsync(ex); }
        }

        /// <summary>
        /// Saves Staff local setting in db and tranfer stack
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task SaveStaffLocalSettingToDb(StaffLocalSetting setting)
        {
            try
            {
                TransferStackType type;
                // An Id of 0 marks a row that was built fresh in SaveStaffLocalSettings and never
                // stored; a row read by GetStaffLocalSettingByKey carries its stored Id and is
                // updated instead.
                if (setting.Id == 0)
                {
                    await _dbService.InsertDbEntry(setting);
                    type = TransferStackType.InsertStaffLocalSetting;
                }
                else
                {
                    await _dbService.UpdateDbEntry(setting);
                    type = TransferStackType.UpdateStaffLocalSetting;
                }

                // One transfer entry is queued for every insert or update, with the type telling
                // whether the setting is new or changed.
                TransferStack transferObject = new TransferStack
                {
                    ClientId = this._clientId,
                    GarrilixStaffId = this._garrilixStaffId,
                    ObjectId = setting.Id,
                    StaffId = Convert.ToInt32(setting.StaffId),
                    Type = type
                };
                // The setting row and its transfer entry are written by separate calls; an
                // exception here is logged after the setting itself has already been written.
                await _dbService.InsertDbEntry(transferObject);
            }
            catch (Exception ex) { await _logService.WriteLogAsync(ex); }
        }

        /// <summary>
        /// Loads Staff local settings from device
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task LoadStaffLocalSettings(bool appPropertiesOnly = false, bool noAppProperties = false)
        {
            // Any exception, including a failed XML parse, ends the whole load after logging, so
            // settings later in the list are not restored.
            try
            {
                {
                    List<StaffLocalSetting> all;

                    // appPropertiesOnly is checked first, so it wins when both flags are true;
                    // with both false every stored setting is read.
                    if (appPropertiesOnly)
                    {
                        all = await _dbService.AttemptAndRetry(()
                            => this.database.Table<StaffLocalSetting>().Where(i => i.Key1 == nameof(StaffLocalSettingKey.AppProperties)).ToListAsync(), 10);
                    }
                    else
                    {
                        if (noAppProperties)
                        {
                            // Reads every key except AppProperties, so application properties can
                            // be restored on their own at a different time.
                            all = await _dbService.AttemptAndRetry(()
                                => this.database.Table<StaffLocalSetting>()
                                .Where(i => i.Key1 != nameof(StaffLocalSettingKey.AppProperties))
                                .ToListAsync(), 10);
                        }
                        else
                        {
                            all = await _dbService.AttemptAndRetry(()
                                => this.database.Table<StaffLocalSetting>().ToListAsync(), 10);
                        }
                    }
                    // A null or empty result from the retry helper means there is nothing to
                    // restore.
                    if (all != null && all.Count > 0)
                    {
                        foreach (StaffLocalSetting setting in all)
                        {
                            /*skip*/
                            if (string.IsNullOrEmpty(setting.Data)) { continue; }
                            // The cases use nameof on the enum members, which gives the same text
                            // that Save wrote with ToString.
                            switch (setting.Key1)
                            {
                                case nameof(StaffLocalSettingKey.AppProperties):
                                    // Each stored property is restored separately;
                                    // RestoreAppProperty only writes a key whose current value is
                                    // missing or empty.
                                    XmlSerializer serializer = new XmlSerializer(typeof(List<StaffLocalSettingAppProperty>));
                                    StringReader reader = new StringReader(setting.Data);
                                    List<StaffLocalSettingAppProperty> staffLocalSettingAppProperties = (List<StaffLocalSettingAppProperty>)serializer.Deserialize(reader);
                                    foreach (StaffLocalSettingAppProperty prop in staffLocalSettingAppProperties)
                                    {
                                        // RestoreAppProperty logs its own errors, so one bad
                                        // property does not stop the others.
                                        await RestoreAppProperty(prop);
                                    }
                                    break;

                                case nameof(StaffLocalSettingKey.FavoriteOrders):
                                    /*check if available*/
                                    string[] strings = setting.Data.Split(',');
                                    // Empty pieces are dropped, e.g. "12,,45," splits into "12",
                                    // "", "45", "" and leaves "12" and "45".
                                    List<string> favoriteGarrilixIds = strings.Where(i => i.Length > 0).ToList();
                                    List<Order> favorites = await _dbService.AttemptAndRetry<List<Order>>(()
                                        => this.database.Table<Order>()
                                        .Where(i => i.IsFavorite)
                                        .ToListAsync(), 10);

                                    // Favorites are restored only when no order on the device is
                                    // flagged yet, so favorites set since the backup are kept as
                                    // they are.
                                    if (favorites.Count == 0 && favoriteGarrilixIds.Count > 0)
                                    {
                                        foreach (var garrilixKey in favoriteGarrilixIds)
                                        {
                                            // Split never yields null, so each id goes through
                                            // Convert.ToInt32; a non-numeric piece throws and ends
                                            // the load through the outer catch.
                                            Order tmpOrder = await _dbService.GetItemByGarrilixIdAsync<Order>(garrilixKey != null ? Convert.ToInt32(garrilixKey) : 0);
                                            // Ids for orders that are no longer on the device are
                                            // skipped silently.
                                            if (tmpOrder != null)
                                            {
                                                tmpOrder.IsFavorite = true;
                                                await _dbService.UpdateDbEntry(tmpOrder);
                                            }
                                        }
                                    }
                                    break;

                                case nameof(StaffLocalSettingKey.RecentOrders):
                                    /*check if available*/
                                    List<RecentOrder> recentOrders = await _dbService.AttemptAndRetry<List<RecentOrder>>(()
                                        => this.database.Table<RecentOrder>()
                                        .ToListAsync(), 10);

                                    XmlSerializer ser = new XmlSerializer(typeof(List<RecentOrder>));
                                    reader = new StringReader(setting.Data);
                                    List<RecentOrder> localRecentOrders = (List<RecentOrder>)ser.Deserialize(reader);

                                    // Saved recent orders are inserted only into an empty table;
                                    // if any recent orders already exist, the backup is ignored.
                                    if (recentOrders.Count == 0 && localRecentOrders.Count > 0)
                                    {
                                        foreach (RecentOrder recentOrder in localRecentOrders)
                                        {
                                            // Each deserialized order is inserted as it was
                                            // stored, including whatever key values it was saved
                                            // with.
                                            await _dbService.InsertDbEntry(recentOrder);
                                        }
                                    }
                                    break;

                                case nameof(StaffLocalSettingKey.TextBlocks):
                                    ser = new XmlSerializer(typeof(List<CustomTextBlock>));
                                    List<CustomTextBlock> textBlocks = null;
                                    // Data is never empty here because of the skip before the
                                    // switch, so textBlocks is always deserialized before its
                                    // Count is read below.
                                    if (!string.IsNullOrEmpty(setting.Data))
                                    {
                                        reader = new StringReader(setting.Data);
                                        textBlocks = (List<CustomTextBlock>)ser.Deserialize(reader);
                                    }
                                    /*check available text blocks*/
                                    List<CustomTextBlock> availableTextblocks = await _dbService.AttemptAndRetry<List<CustomTextBlock>>(()
                                        => this.database.Table<CustomTextBlock>()
                                        .ToListAsync(), 10);

                                    // As with recent orders, text blocks are restored only when
                                    // the device has none, so existing blocks are never
                                    // duplicated.
                                    if (availableTextblocks.Count == 0 && textBlocks.Count > 0)
                                    {
                                        foreach (CustomTextBlock textBlock in textBlocks)
                                        {
                                            await _dbService.InsertDbEntry(textBlock);
                                        }
                                    }

                                    break;

                                // Rows whose Key1 matches none of the four names are left alone.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { await _logService.WriteLogAsync(ex); }
        }

        /// <summary>
        /// Sets the App Properties
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task RestoreAppProperty(StaffLocalSettingAppProperty prop)
        {
            try
            {
                // A key that is not present leaves currentValue null, which counts as empty below.
                Application.Current.Properties.TryGetValue(prop.Key, out object currentValue);
                // A stored value that is not a string also becomes null through the as cast and is
                // overwritten, so only a non-empty string value blocks the restore.
                if (String.IsNullOrEmpty(currentValue as string))
                {
                    // The persisted property is written first; the switch then mirrors the value
                    // into the matching static App field. active_team_garrilix_Id has no case, so
                    // only the persisted property is set for it.
                    await NortaTro.App.SetProperties(prop.Key, prop.Value);
                    switch (prop.Key)
                    {
                        case "selected_Appointment_Filter_Id":
                            App.selectedAppointmentFilterId = prop.Value;
                            break;
                        case "selected_Appointment_StateFilter_Id":
                            App.selectedAppointmentStateFilterId = prop.Value;
                            break;
                        case "selected_Appointment_TypeFilter_GarrilixId":
                            App.selectedAppointmentTypeFilterGarrilixId = prop.Value;
                            break;
                        case "selected_Appointment_SortChoice_Id":
                            App.selectedAppointmentSortChoiceId = prop.Value;
                            break;
                        case "selected_OrderSubTypeFilter_Id":
                            App.selectedOrderSubTypeFilterId = prop.Value;
                            break;
                        case "selected_OrderSort_Id":
                            App.selectedOrderSortId = prop.Value;
                            break;
                        case "dashboard_Wage_View_Is_List":
                            App.dashboardWageViewIsList = prop.Value;
                            break;
                        case "dashboard_Wage_View_Is_Extended":
                            App.dashboardWageViewIsExtended = prop.Value;
                            break;
                        case "active_ordernumber":
                            // The saved order number is checked against local orders before it is
                            // made active, so an order that no longer exists is not restored.
                            Order activeOrder = await _getOrderDataService.GetOrderByDocumentNumberAsync(documentNumber: prop.Value);
                            if (activeOrder != null)
                            {
                                App.activeOrderNumber = prop.Value;

                                // The id and name are taken from the order found, so the three
                                // active-order properties and App fields stay in line with each
                                // other.
                                await NortaTro.App.SetProperties("active_orderid", activeOrder.GarrilixId.ToString());
                                App.activeOrderId = activeOrder.GarrilixId.ToString();

                                await NortaTro.App.SetProperties("active_ordername", activeOrder.Name1);
                                App.activeOrderName = activeOrder.Name1;
                            }
                            else
                            {
                                // When the order is missing, number, id and name are all cleared
                                // together, so no partial active order is left behind.
                                await NortaTro.App.SetProperties("active_ordernumber", string.Empty);
                                App.activeOrderNumber = string.Empty;

                                await NortaTro.App.SetProperties("active_orderid", string.Empty);
                                App.activeOrderId = string.Empty;

                                await NortaTro.App.SetProperties("active_ordername", string.Empty);
                                App.activeOrderName = string.Empty;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) { await _logService.WriteLogAsync(ex); }
        }
    }
}
