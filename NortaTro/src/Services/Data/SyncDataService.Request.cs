/*
 * Synchronizes the local database with the server. The request is an XML document. Sync picks the
 * tables for a sync type and collects the ids this device holds for each one, or takes them from
 * given records. It then wraps them in the header from CreateXMLSyncHeader and posts the text.
 * From the server's reply it applies the delete entries, through DeleteRecord or through a data
 * service for each composite-key table, and sets change flags on SyncReturnResult. The full reply
 * list then goes to ProcessSyncResult. Each helper catches and logs its own exceptions and returns
 * what it has built so far, so a failure gives a shorter request rather than an exception.
 */
using Acr.UserDialogs;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Dialog;
using NortaTro.Services.Data.Transfer;
using NortaTro.ViewModels.Base;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Net.Http;
using System.ComponentModel.DataAnnotations;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        /// <summary>
        /// Runs one full request and response round for the given sync type and returns flags that
        /// show which areas changed. A missing reply, a missing list or a reported failure with a
        /// message gives a fresh, empty SyncReturnResult. An exception anywhere ends the round with
        /// an alert, and the flags set up to that point are returned. The appointment notification
        /// check compares against the field _garrilixStaffId, not against this parameter.
        /// </summary>
        async Task<SyncReturnResult> Sync(int garrilixStaffId, SyncType syncType, bool forceFirstSync = false, bool getStaffLocalSettings = false, List<object> recordsToGet = null)
        {
            // One start time serves both the first duration log and the total duration log at the
            // end.
            DateTime startTime = DateTime.Now;
            // The delete phase sets flags on this instance, and the value ProcessSyncResult
            // returns later replaces it.
            SyncReturnResult syncReturnResult = new SyncReturnResult();
            try
            {
                #region BASIC) Get tables to sync depends on 'syncType'
                // The table list is only read by GetExistingGarrilixIds in the last branch below.
                // For GetRecords it is empty, or holds only StaffLocalSetting when
                // getStaffLocalSettings is set.
                List<string> sortedTables = GetTablesBySyncType(syncType, getStaffLocalSettings, recordsToGet);
                #endregion

                #region PRE 1) Create XML string with existing GarrilixIds and table names to get back all new/modified/deleted records
                // Each entry has the form "Table;id1,id2,". The loop below turns every entry into
                // one table element.
                List<string> resList = new List<string>();
                if (syncType == SyncType.SyncClientsForLogIn)
                {
                    // With nothing after the semicolon the split gives ["Clients", ""]. The empty
                    // id is skipped, so the request names the table with no id elements.
                    resList.Add("Clients;"); //add only client
                }
                else if (syncType == SyncType.SyncStaffsForLogIn)
                {
                    resList.Add("Staffs;"); //add only staffs
                }
                else if (syncType == SyncType.GetRecords)
                {
                    // For GetRecords, the ids come from the objects the caller passed, grouped by
                    // their sqlite table name.
                    resList = CreateXMLBodyFromIdsToGet(recordsToGet);
                }
                else
                {
                    // For the remaining types, the ids are read from the local database. A table
                    // without a GarrilixId column gets no entry, so it does not appear in the
                    // request.
                    resList = GetExistingGarrilixIds(garrilixStaffId, sortedTables); //add all tables
                }
                // This duration covers choosing the tables and collecting the ids.
                await _logService.WriteLogAsync("SortedTablesLoop - Duration", syncType.ToString(), LogLevel.Debug, DateTime.Now - startTime);
                #endregion

                #region PRE 2) BuildUp XML string

                DateTime startBuildUpXML = DateTime.Now;
                // The header opens the root element and is returned with it still open. Every
                // table element below goes inside it, and the closing tag is added after the loop.
                var builder = await CreateXMLSyncHeader(garrilixStaffId, syncType);

                // Only tables that go through the plain GarrilixId branch are recorded here. The
                // delete phase later uses this list to decide whether the generic DeleteRecord may
                // run for a table.
                List<string> tablesWithGarrilixId = new List<string>();

                foreach (string item in resList)
                {
                    // Each entry becomes a table element holding one name element and zero or more
                    // id elements.
                    builder.Append("<table>");

                    // Each entry must have the form "Table;id1,id2," with a semicolon, otherwise
                    // index 1 does not exist. The trailing comma from GetExistingGarrilixIds
                    // leaves an empty last id, which is skipped further down.
                    string[] tableAndIds = item.Split(';');

                    string tableName = tableAndIds[0];
                    // For example, "Orders;12,15," splits into ["12", "15", ""].
                    var ids = tableAndIds[1].Split(',').ToList();

                    builder.Append("<name>" + tableName + "</name>");

                    //NO GarrilixId available
                    if (tableName == "ArticleGroupAssigns")
                    {
                        // This composite-key table ignores the ids from resList. Its id elements
                        // are built from every local row as "groupId,articleId". The delete phase
                        // reads the server's ids in that same order, group first.
                        var groupAssigns = await _dbService.GetDbTable<ArticleGroupAssign>();
                        foreach (var assign in groupAssigns)
                        {
                            builder.Append("<id>" + assign.GarrilixGroupId.ToString() + "," + assign.GarrilixArticleId.ToString() + "</id>");
                        }
                    }
                    else if (tableName == "StaffWageAccounts")
                    {
                        // Only the wage accounts of the given staff member are sent, each keyed as
                        // "staffId,accountId".
                        var staffAccounts = await _wageAccountDataService.GetLocalDBStaffWageAccountsAsync(garrilixStaffId);
                        foreach (var staffAccount in staffAccounts)
                        {
                            builder.Append("<id>" + staffAccount.GarrilixStaffId.ToString() + "," + staffAccount.AccountId.ToString() + "</id>");
                        }
                    }
                    else if (tableName == "DocuAddressAssign")
                    {
                        // This service call may return null. The table element then holds only its
                        // name.
                        var assigns = await _docuDataService.GetAllDocuAddressAssigns();
                        if (assigns != null)
                        {
                            foreach (var assign in assigns)
                            {
                                builder.Append("<id>" + assign.GarrilixDocuId.ToString() + "," + assign.GarrilixAddressId.ToString() + "</id>");
                            }
                        }
                    }
                    else if (tableName == "DocumentOrderMemberAssign")
                    {
                        // Every local row is sent as "orderId,addressId". The delete branch parses
                        // both parts as integers.
                        var assigns = await _dbService.GetDbTable<DocumentOrderMemberAssign>();
                        foreach (var assign in assigns)
                        {
                            builder.Append("<id>" + assign.GarrilixOrderId.ToString() + "," + assign.GarrilixAddressId.ToString() + "</id>");
                        }
                    }
                    else if (tableName == "MajorSetting")
                    {
                        // This table is keyed by the single SettingId and is not added to
                        // tablesWithGarrilixId. A server delete for it therefore reaches the
                        // generic branch, where DeleteRecord is not called.
                        var settings = await _dbService.GetDbTable<MajorSetting>();
                        foreach (var setting in settings)
                        {
                            builder.Append("<id>" + setting.SettingId.ToString() + "</id>");
                        }
                    }
                    else if (tableName == "DocuAttributeAssign")
                    {
                        // Each row is keyed as "docuId,attributeId", the same order the delete
                        // branch reads back.
                        var assigns = await _dbService.GetDbTable<DocuAttributeAssign>();
                        foreach (var assign in assigns)
                        {
                            builder.Append("<id>" + assign.GarrilixDocuId.ToString() + "," + assign.GarrilixDocuAttributeId.ToString() + "</id>");
                        }
                    }
                    else if (tableName == "DocuTypeTextBlockGroupAssign")
                    {
                        // Each row is keyed as "docuTypeId,textBlockGroupId". A null result leaves
                        // the table element empty.
                        var assigns = await _docuDataService.GetTextBlockGroupAssigns();
                        if (assigns != null)
                        {
                            foreach (var assign in assigns)
                            {
                                builder.Append("<id>" + assign.DocuTypeId.ToString() + "," + assign.TextBlockGroupId.ToString() + "</id>");
                            }
                        }
                    }
                    else if (tableName == "DocuTypeChecklistAssign")
                    {
                        // Each row is keyed as "docuTypeId,checklistId". A null result leaves the
                        // table element empty.
                        var assigns = await _docuDataService.GetAllDocuTypeChecklistAssigns();
                        if (assigns != null)
                        {
                            foreach (var assign in assigns)
                            {
                                builder.Append("<id>" + assign.DocuTypeGarrilixId.ToString() + "," + assign.ChecklistGarrilixId.ToString() + "</id>");
                            }
                        }
                    }
                    else if (tableName == "DocuTypeDocumentHeaderGroupAssign")
                    {
                        // Each row is keyed as "docuTypeId,documentHeaderGroupId". A null result
                        // leaves the table element empty.
                        var assigns = await _docuDataService.GetAllDocuTypeDocumentHeaderGroupAssigns();
                        if (assigns != null)
                        {
                            foreach (var assign in assigns)
                            {
                                builder.Append("<id>" + assign.DocuTypeGarrilixId.ToString() + "," + assign.DocumentHeaderGroupGarrilixId.ToString() + "</id>");
                            }
                        }
                    }
                    else
                    {
                        //GarrilixIds available
                        foreach (string id in ids)
                        {
                            // The empty string left by a trailing comma, or by an entry with no
                            // ids, produces no id element.
                            if (id != string.Empty) builder.Append("<id>" + id + "</id>");
                        }

                        // A table listed here may later have server deletes applied by GarrilixId
                        // through DeleteRecord.
                        tablesWithGarrilixId.Add(tableName);
                    }
                    builder.Append("</table>");
                }
                // This closes the root element opened by CreateXMLSyncHeader.
                builder.Append("</root>");

                await _logService.WriteLogAsync("buildUpXML - Duration", syncType.ToString(), LogLevel.Debug, DateTime.Now - startBuildUpXML);

                #endregion

                #region 3) Post string and receive result
                string syncString = builder.ToString();

                // get sync result model and check it
                TransferResult result = await PostGarrilixDatabaseSchema(syncString);

                // A missing reply or sync model ends the round silently, without an alert.
                if (result == null || result.SyncModel == null)
                    return new SyncReturnResult();

                // The list is read before the error checks because a failure that has no message
                // still goes on to process it.
                List<KpmFunction_GetSyncList_Result> SyncList = result.SyncModel.SyncList;

                // A failure with a message shows an alert and stops. A success that still carries
                // a message is only logged, and processing continues.
                if (!result.Success && !string.IsNullOrEmpty(result.SyncModel.ErrorMessage))
                {
                    await _dialogService.ShowAlertAsync("Synchronisation fehlgeschlagen. Bitte Administrator kontaktieren.\n\nFehlermeldung:\n" + result.SyncModel.ErrorMessage, "Synchronisation", "OK");
                    return new SyncReturnResult();
                }
                else if (!string.IsNullOrEmpty(result.SyncModel.ErrorMessage))
                {
                    await _logService.WriteLogAsync("SyncList", result.SyncModel.ErrorMessage, LogLevel.Error);
                }

                // A missing list is logged and ends the round with an empty result.
                if (SyncList == null)
                {
                    await _logService.WriteLogAsync("SyncList", "result.SyncModel.SyncList is null", LogLevel.Error);
                    return new SyncReturnResult();
                }

                // Only the Delete entries are handled in this loop. The full list, deletes
                // included, goes to ProcessSyncResult afterwards.
                var deleteRecords = SyncList.Where(t => t.Type == "Delete").ToList();
                #endregion

                #region 4) Process SyncList: Insert, Update, Deletes, ScriptDatabase

                foreach (var record in deleteRecords)
                {
                    // Server deletes for StaffLocalSetting are never applied locally.
                    if (record.Tablename == "StaffLocalSetting") continue;

                    #region Appointment
                    if (record.Tablename == "Appointments" && !string.IsNullOrEmpty(record.Id))
                    {
                        // Convert.ToInt32 throws on a non-numeric id, and the outer catch then
                        // ends the whole round with an alert.
                        int appointmentGarrilixId = Convert.ToInt32(record.Id);

                        var delAppointment = await _dbService.GetItemByGarrilixIdAsync<Appointment>(appointmentGarrilixId);

                        // A notification is shown only when the appointment was last changed by
                        // someone other than the current staff member. The row is read before
                        // it is removed.
                        if (delAppointment != null && delAppointment.ModUserId != _garrilixStaffId)
                            await ViewModelLocator.Resolve<AppointmentDataService>().ShowNotificationForNewAppointment(delAppointment, delete: true);
                        // The delete runs whether or not the appointment was found locally.
                        // DeleteRecord does nothing unless the id parses as a number.
                        DeleteRecord(record.Tablename, record.Id);
                    }

                    #endregion Appointment

                    #region Docu related records
                    else if (record.Tablename == "ArticleGroupAssigns")
                    {
                        // The server id must contain a comma, otherwise ids[1] throws and the
                        // outer catch ends the round. The order matches the request: group id
                        // first, then article id.
                        string[] ids = (record.Id).Split(',');
                        var garrilixArticleId = ids[1];
                        var garrilixGroupId = ids[0];
                        // The arguments go in article then group order, which is the reverse of
                        // the id string.
                        await DeleteArticleGroupAssign(garrilixArticleId, garrilixGroupId);
                    }
                    else if (record.Tablename == "StaffWageAccounts")
                    {
                        string[] ids = (record.Id).Split(',');
                        var garrilixStaffIdStr = ids[0];
                        var garrilixAccountId = ids[1];
                        // The id string is "staffId,accountId", the same order as the request.
                        await DeleteStaffWageAccount(garrilixStaffIdStr, garrilixAccountId);
                    }
                    else if (record.Tablename == "DocuAddressAssign")
                    {
                        string[] ids = (record.Id).Split(',');
                        var garrilixDocuId = ids[0];
                        var garrilixAddressId = ids[1];
                        // Both parts are passed on as strings, with no parsing here.
                        await _docuDataService.DeleteDocuAddressAssign(garrilixDocuId, garrilixAddressId);
                    }
                    else if (record.Tablename == "DocumentOrderMemberAssign")
                    {
                        string[] ids = (record.Id).Split(',');
                        var garrilixOrderId = ids[0];
                        var garrilixAddressId = ids[1];
                        int orderGarrilixId, addressGarrilixId;
                        // TryParse means a pair with a non-numeric part is skipped silently. Other
                        // branches instead let Convert.ToInt32 throw.
                        if (int.TryParse(garrilixOrderId, out orderGarrilixId) && int.TryParse(garrilixAddressId, out addressGarrilixId))
                            await _orderDataService.DeleteDocumentOrderMemberAssign(orderGarrilixId, addressGarrilixId);
                    }
                    else if (record.Tablename == "DocuAttributeAssign")
                    {
                        string[] ids = record.Id.Split(',');
                        var garrilixDocuIdStr = ids[0];
                        var garrilixAttributeIdStr = ids[1];
                        if (!string.IsNullOrEmpty(garrilixDocuIdStr) && !string.IsNullOrEmpty(garrilixAttributeIdStr))
                            await _docuDataService.DeleteDocuAttributeAssign(null, Convert.ToInt32(garrilixDocuIdStr), Convert.ToInt32(garrilixAttributeIdStr));
                    }
                    else if (record.Tablename == "DocuTypeTextBlockGroupAssign")
                    {
                        string[] ids = record.Id.Split(',');
                        var docuTypeIdStr = ids[0];
                        var textBlockGroupIdStr = ids[1];
                        if (!string.IsNullOrEmpty(docuTypeIdStr) && !string.IsNullOrEmpty(textBlockGroupIdStr))
                            await _docuDataService.DeleteDocuTypeTextBlockGroupAssign(Convert.ToInt32(docuTypeIdStr), Convert.ToInt32(textBlockGroupIdStr));
                    }
                    else if (record.Tablename == "DocuTypeChecklistAssign")
                    {
                        string[] ids = record.Id.Split(',');
                        var docuTypeIdStr = ids[0];
                        var checklistIdStr = ids[1];
                        if (!string.IsNullOrEmpty(docuTypeIdStr) && !string.IsNullOrEmpty(checklistIdStr))
                            await _docuDataService.DeleteDocuTypeChecklistAssign(Convert.ToInt32(docuTypeIdStr), Convert.ToInt32(checklistIdStr));
                    }
                    else if (record.Tablename == "DocuTypeDocumentHeaderGroupAssign")
                    {
                        string[] ids = record.Id.Split(',');
                        var docuTypeIdStr = ids[0];
                        var documentHeaderGroupIdStr = ids[1];
                        if (!string.IsNullOrEmpty(docuTypeIdStr) && !string.IsNullOrEmpty(documentHeaderGroupIdStr))
                            await _docuDataService.DeleteDocuTypeDocumentHeaderGroupAssign(Convert.ToInt32(docuTypeIdStr), Convert.ToInt32(documentHeaderGroupIdStr));
                    }
                    #endregion

                    else // maybe StaffLicense, Wages, StaffLocalSetting, Staffs, TeamDays, TeamMonths, Teams, TeamAssigns
                    {
                        // An Orders delete sets its flag whether or not the order exists locally.
                        // A known order first has its dependent records removed through
                        // DeleteRecordsByOrderId.
                        if (record.Tablename == "Orders")
                        {
                            syncReturnResult.OrdersModified = true;

                            int garrilixId = 0;
                            if (int.TryParse(record.Id, out garrilixId))
                            {
                                var order = await _dbService.GetItemByGarrilixIdAsync<Order>(garrilixId);
                                if (order != null)
                                {
                                    bool tourModified = await DeleteRecordsByOrderId(order);
                                    // A false result skips the generic DeleteRecord below for this
                                    // entry. If the order was not found, or its id is not numeric,
                                    // the entry falls through to the generic delete.
                                    if (!tourModified) continue;
                                }
                            }
                        }
                        else if (record.Tablename == "SysMobileSettings" || record.Tablename == "MobileSettingProfileSettings")
                        {
                            // These flags tell the caller which areas changed. Each is set as soon
                            // as a delete for its table appears, even if no local row is removed.
                            syncReturnResult.MobileSettingsModified = true;
                        }
                        else if (record.Tablename == "StaffLicense")
                        {
                            syncReturnResult.LicensesModified = true;
                        }
                        else if (record.Tablename == "Staffs")
                        {
                            syncReturnResult.StaffsModified = true;
                        }
                        else if (record.Tablename == "Wages")
                        {
                            syncReturnResult.WagesModified = true;
                        }
                        else if (record.Tablename == "TeamAssigns" || record.Tablename == "Teams")
                        {
                            syncReturnResult.TeamsModified = true; //staff teams
                        }

                        //delete all records which were sent with sync request and should be deleted
                        if (tablesWithGarrilixId.Contains(record.Tablename))
                        {
                            // The transfer data is backed up before the row is deleted, because
                            // the local Id and GarrilixId can no longer be read once it is gone.
                            // int.Parse throws on an id that is not numeric.
                            if (record.Tablename.ToLower() == "deliverynotepos")
                            {
                                //BACKUP Transferdaten für die Delivery Note
                                var delNotePos = await _dbService.GetItemByGarrilixIdAsync<DeliveryNotePos>(int.Parse(record.Id));
                                // The row is read by GarrilixId before it is deleted. If it is not
                                // found locally, no backup call is made, but the delete below
                                // still runs.
                                if (delNotePos != null)
                                {
                                    // The local Id and the GarrilixId are both handed to the
                                    // transfer service while the row still exists.
                                    await _transferDeliveryNote.PopPosSetDelNotePosGarrilixId(delNotePos.Id, delNotePos.GarrilixId);
                                }
                            }
                            // The generic delete by GarrilixId, which only runs for tables whose
                            // ids were sent in this request.
                            DeleteRecord(record.Tablename, record.Id);
                        }
                    }
                }

                #region Insert,Update

                // Receives the full reply list and the flags set so far, and whatever it returns
                // becomes the result of this round.
                syncReturnResult = await ProcessSyncResult(garrilixStaffId, SyncList, syncType, syncReturnResult);

                #endregion

                #endregion
                // The total duration of the round, measured from startTime.
                await _logService.WriteLogAsync("Duration", syncType.ToString(), LogLevel.Debug, DateTime.Now - startTime);

                // GetTotalMemory(true) forces a collection before measuring. The byte count is
                // divided by 1000, so 2,500,000 bytes is logged as 2500 in "n" format (with
                // culture-specific separators and decimals) followed by KB.
                await _logService.WriteLogAsync("MemoryUsage", string.Format("{0:n} KB", GC.GetTotalMemory(true) / 1000), LogLevel.Debug);
            }
            catch (Exception ex)
            {
                // Every exception, including parse and index errors from the delete loop, ends
                // here with a general alert and a log entry.
                await _dialogService.ShowAlertAsync("Synchronisation fehlgeschlagen. Bitte Administrator kontaktieren.", "Synchronisation", "OK");
                await _logService.WriteLogAsync(ex);
            }
            return syncReturnResult;
        }
        /// <summary>
        /// Turns the given records into "Table;id1,id2" entries, merging only records that follow
        /// one another and share a table. For example, X ids 5 and 7, then Y id 3, then X id 9 give
        /// "X;5,7", "Y;3" and "X;9". No trailing comma is added. A null list throws at the foreach,
        /// and the catch returns an empty list.
        /// </summary>
        List<string> CreateXMLBodyFromIdsToGet(List<object> recordsToGet)
        {
            var list = new List<string>();
            try
            {
                foreach (var record in recordsToGet)
                {
                    // The table name comes from the sqlite-net TableAttribute. A type without one
                    // leaves the name empty, and that record is skipped.
                    var tableAttribute = record.GetType().GetCustomAttributes(typeof(SQLite.TableAttribute), false);
                    string recordName = string.Empty;
                    if (tableAttribute.Count() > 0)
                    {
                        recordName = ((tableAttribute.First() as SQLite.TableAttribute).Name);
                    }

                    // Only the most recent entry is checked, which is why records of the same
                    // table must be adjacent to share an entry.
                    string lastItem = list.LastOrDefault();
                    if (!string.IsNullOrEmpty(recordName))
                    {
                        if (lastItem != null && lastItem.StartsWith(recordName + ";"))
                        {
                            // A matching entry is taken out, and it is added back at the end once
                            // the new id has been appended.
                            list.Remove(lastItem);
                        }
                        else
                        {
                            lastItem = recordName + ";";
                        }
                        // Every type passed in must have a GarrilixId property, otherwise
                        // GetProperty returns null and the exception is logged. In that case the
                        // list built so far is returned.
                        object garrilixId = record.GetType().GetProperty("GarrilixId").GetValue(record, null);

                        if (garrilixId != null)
                        {
                            // The first id follows the semicolon directly, and each later id is
                            // joined with a comma.
                            if (lastItem.EndsWith(";"))
                                lastItem += garrilixId.ToString(); //id1
                            else
                                lastItem += "," + garrilixId.ToString(); //id1,id2

                            list.Add(lastItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged synchronously, and the entries built so far are
                // returned.
                _logService.WriteLog(ex);
            }
            return list;
        }

        /// <summary>
        /// Builds the opening &lt;root&gt; element and the device fields. The caller appends the
        /// &lt;table&gt; elements and closes &lt;/root&gt;. The device name is XML-escaped; other
        /// values are concatenated without XML escaping.
        /// </summary>
        async Task<StringBuilder> CreateXMLSyncHeader(int garrilixStaffId, SyncType syncType)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                // The sync date is always now minus three years, and firstsync is always sent as
                // true.
                var lastSyncDate = DateTime.Now;
                lastSyncDate = lastSyncDate.AddYears(-3); //needed for Exceptions 'not-set DateTimes'
                // The format gives a compact date, a space and a 24-hour time, for example
                // "yyyyMMdd HH:mm:ss" filled in.
                string syncDateTime = lastSyncDate.ToString("yyyyMMdd HH:mm:ss");
                string dbGuid = string.Empty;
                // Login syncs do not look up the database GUID and send an empty dbguid element.
                if (syncType != SyncType.SyncClientsForLogIn && syncType != SyncType.SyncStaffsForLogIn)
                {
                    dbGuid = await _settingsDataService.GetDBGuid();
                }
                string deviceName = System.Security.SecurityElement.Escape(Xamarin.Essentials.DeviceInfo.Name);
                string deviceModel = Xamarin.Essentials.DeviceInfo.Model;
                string platform = Device.RuntimePlatform;
                string deviceVersion = Xamarin.Essentials.DeviceInfo.VersionString;
                string idiom = Device.Idiom.ToString();
                // The version is the one on the executing assembly, formatted with all four parts.
                string appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                builder.Append("<root>");
                builder.Append("<staffid>" + garrilixStaffId.ToString() + "</staffid>");
                builder.Append("<dbguid>" + dbGuid + "</dbguid>");
                builder.Append("<firstsync>true</firstsync>");
                builder.Append("<syncdatetime>" + syncDateTime + "</syncdatetime>");
                builder.Append("<deviceName>" + deviceName + "</deviceName>");
                builder.Append("<deviceType>" + deviceModel + "</deviceType>");
                builder.Append("<devicePlatform>" + platform + "</devicePlatform>");
                builder.Append("<deviceVersion>" + deviceVersion + "</deviceVersion>");
                builder.Append("<deviceIdiom>" + idiom + "</deviceIdiom>");
                builder.Append("<appVersion>" + appVersion + "</appVersion>");

                // Synctype. Setting can be SyncCommon, SyncTeamMember, SyncWage, SyncAll, AdditionalStaff
                if (syncType == SyncType.SyncTeamMember)
                {
                    builder.Append("<synctype>AdditionalStaff</synctype>");
                }
                else if (syncType == SyncType.GetRecords)
                {
                    builder.Append("<synctype>GetRecords</synctype>");
                }
                else
                {
                    builder.Append("<synctype></synctype>");
                }

            }
            catch (Exception ex)
            {
                // On an exception the partly built header is still returned, and the caller
                // appends the tables to it.
                await _logService.WriteLogAsync(ex);
            }
            return builder;
        }

        /// <summary>
        /// Reads the GarrilixIds per table directly with Microsoft.Data.Sqlite. Tables without a
        /// GarrilixId column are left out of the result, which also keeps them out of the request.
        /// </summary>
        List<string> GetExistingGarrilixIds(int garrilixStaffId, List<string> sortedTables)
        {
            List<string> list = new List<string>();
            try
            {
                // Keyed by the trimmed table name. A name that repeats in sortedTables makes Add
                // throw, and the catch then returns an empty list.
                Dictionary<string, string> pairs = new Dictionary<string, string>();
                // This opens its own connection to App.DbPath instead of going through _dbService,
                // and it is disposed by the using block.
                using (var conn = new SqliteConnection("Data Source=" + App.DbPath))
                {
                    conn.Open();

                    foreach (var tableNameToSearch in sortedTables)
                    {
                        if (ColumnExists(conn, tableNameToSearch, "GarrilixId"))
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            using (var command = conn.CreateCommand())
                            {
                                // The table name is concatenated into the SQL as it stands. The
                                // names come from the fixed list in GetTablesBySyncType.
                                command.CommandText = "select GarrilixId from " + tableNameToSearch;
                                // Tables with a GarrilixStaffId column are limited to the current
                                // staff member, except the four listed tables, which send all
                                // local ids.
                                if (ColumnExists(conn, tableNameToSearch, "GarrilixStaffId") && tableNameToSearch != "TeamAssigns" && tableNameToSearch != "Appointments" && tableNameToSearch != "Docu" && tableNameToSearch != "TextBlock")
                                    command.CommandText += " where GarrilixStaffId = " + garrilixStaffId.ToString();

                                SqliteDataReader reader = command.ExecuteReader();
                                while (reader.Read())
                                {
                                    // GetInt32 reads the first column. Ids of zero or below are
                                    // not sent.
                                    int id = reader.GetInt32(0);

                                    if (id > 0)
                                    {
                                        // Each id is followed by a comma, so 12 and 15 give
                                        // "12,15,". Sync skips the empty last part.
                                        stringBuilder.Append(id);
                                        stringBuilder.Append(",");
                                    }
                                }
                                reader.Close();
                            }

                            pairs.Add(tableNameToSearch.Trim(), stringBuilder.ToString());
                        }
                    }

                    conn.Close();
                }

                // A table that has the column but no positive ids gives an entry such as
                // "Orders;", which becomes a table element with no ids.
                list = pairs.Select(x => x.Key + ";" + x.Value).ToList();
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
            }
            return list;
        }

        public bool ColumnExists(SqliteConnection conn, string tableName, string columnName)
        {
            bool retVal = false;
            try
            {
                using (var command = conn.CreateCommand())
                {
                    // The table name is wrapped in double quotes, and any embedded quote is
                    // doubled.
                    command.CommandText = "PRAGMA table_info(\"" + tableName.Replace("\"", "\"\"") + "\")";
                    SqliteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var dbColumnName = reader.GetValue(1);
                        if (columnName.Equals(dbColumnName))
                        {
                            reader.Close();
                            retVal = true;
                            break;
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
            }
            return retVal;
        }
        /// <summary>
        /// The order of this list sets the order in which GetExistingGarrilixIds queries the
        /// tables. A sync type not listed in the switch yields an empty list, apart from the
        /// optional StaffLocalSetting.
        /// </summary>
        List<string> GetTablesBySyncType(SyncType syncType, bool getStaffLocalSettings, List<object> recordsToGet = null)
        {
            List<string> tables = new List<string>();
            try
            {
                //get list of tables to sync depends on sync typ
                switch (syncType)
                {
                    case SyncType.SyncCommon:
                    case SyncType.SyncAll:
                        //Client table needs to be first in the list to get it loaded before staff list.  
                        tables.Add("Clients");
                        tables.Add("Staffs");
                        tables.Add("SysMobileSettings");
                        tables.Add("MobileSettingProfiles");
                        tables.Add("MobileSettingProfileSettings");
                        tables.Add("Countries");
                        tables.Add("AddressComObjects");
                        tables.Add("Addresses");
                        tables.Add("AddressDeliveries");
                        tables.Add("ArticleGroups");
                        tables.Add("Articles");
                        tables.Add("ArticleGroupAssigns");
                        tables.Add("Teams");
                        tables.Add("TeamAssigns");
                        tables.Add("Orders");
                        tables.Add("OrderPos");
                        tables.Add("DeliveryNotes");
                        tables.Add("DeliveryNotePos");
                        tables.Add("AppointmentImportants");
                        tables.Add("AppointmentResources");
                        tables.Add("AppointmentStates");
                        tables.Add("AppointmentTypes");
                        tables.Add("Appointments");
                        tables.Add("AppointmentStaffAssigns");
                        tables.Add("ActivityTypes");
                        tables.Add("Activities");
                        tables.Add("ActivityAssign");
                        tables.Add("ProofOfPerformances");
                        tables.Add("ProofOfPerformancePos");
                        tables.Add("Contracts");
                        tables.Add("ContractPos");
                        tables.Add("EquipmentBases");
                        tables.Add("Eqipments");
                        tables.Add("StaffBookingWages");
                        tables.Add("StaffWageAccounts");
                        tables.Add("StaffDays");
                        tables.Add("StaffMonths");
                        tables.Add("WageAccountTypes");
                        tables.Add("WageGroups");
                        tables.Add("WageTypes");
                        tables.Add("Wages");
                        tables.Add("ComTypes");
                        tables.Add("SysComTypes");
                        tables.Add("Checklists");
                        tables.Add("ChecklistFields");
                        tables.Add("ProofOfPerformanceChecklistAssigns");
                        tables.Add("Icons");
                        tables.Add("StaffLicense");
                        tables.Add("OrderPartialGroups");
                        tables.Add("OrderPartialGroupPositions");
                        tables.Add("TimeModels");
                        tables.Add("MajorSetting");
                        tables.Add("StaffTypes");
                        tables.Add("TextBlockGroup");
                        tables.Add("TextBlock");
                        tables.Add("MemberType");
                        tables.Add("DocuType");
                        tables.Add("DocuAttribute");
                        tables.Add("DocuState");
                        tables.Add("Docu");
                        tables.Add("DocuFile");
                        tables.Add("DocuAddressAssign");
                        tables.Add("DocuAttributeAssign");
                        tables.Add("DocumentOrderMemberAssign");
                        tables.Add("DocuTypeTextBlockGroupAssign");
                        tables.Add("DocuTypeChecklistAssign");
                        tables.Add("DocuTypeDocumentHeaderGroupAssign");
                        tables.Add("DocuChecklistAssign");
                        break;
                    case SyncType.SyncAddress:
                        tables.Add("Addresses");
                        break;
                    case SyncType.SyncTeamMember:
                        tables.Add("StaffWageAccounts");
                        tables.Add("StaffDays");
                        tables.Add("StaffMonths");
                        tables.Add("Wages");
                        break;
                    case SyncType.SyncWage:
                        tables.Add("Wages");
                        tables.Add("StaffBookingWages");
                        tables.Add("StaffWageAccounts");
                        tables.Add("StaffDays");
                        tables.Add("StaffMonths");
                        tables.Add("Orders");
                        tables.Add("TimeModels");
                        break;
                    case SyncType.SyncClientsForLogIn:
                        tables.Add("Clients");
                        break;
                    case SyncType.SyncStaffsForLogIn:
                        tables.Add("Staffs");
                        break;
                    case SyncType.SyncNewOrders:
                        tables.Add("Addresses");
                        tables.Add("Orders");
                        break;
                    case SyncType.SyncArticles:
                        tables.Add("Articles");
                        tables.Add("ArticleGroups");
                        tables.Add("ArticleGroupAssigns");
                        break;
                    case SyncType.SyncDocus:
                        tables.Add("Addresses");
                        tables.Add("AddressComObjects");
                        tables.Add("Orders");
                        tables.Add("TextBlockGroup");
                        tables.Add("TextBlock");
                        tables.Add("MemberType");
                        tables.Add("DocuType");
                        tables.Add("DocuAttribute");
                        tables.Add("DocuState");
                        tables.Add("Docu");
                        tables.Add("DocuFile");
                        tables.Add("DocuAddressAssign");
                        tables.Add("DocuAttributeAssign");
                        tables.Add("DocumentOrderMemberAssign");
                        tables.Add("DocuTypeTextBlockGroupAssign");
                        tables.Add("DocuTypeChecklistAssign");
                        tables.Add("DocuTypeDocumentHeaderGroupAssign");
                        tables.Add("DocuChecklistAssign");
                        break;
                    // GetRecords needs no tables here, because its ids come from
                    // CreateXMLBodyFromIdsToGet.
                    case SyncType.GetRecords:

                        break;
                }
                // StaffLocalSetting is added last for any sync type when requested, but the delete
                // phase ignores server deletes for it.
                if (getStaffLocalSettings) tables.Add("StaffLocalSetting");
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
            }
            return tables;
        }
        /// <summary>
        /// Deletes local rows whose GarrilixId equals the given id. A composite id such as "3,7" or
        /// any other non-numeric text fails the long parse and deletes nothing. Errors are logged
        /// and not rethrown.
        /// </summary>
        void DeleteRecord(string tableName, string garrilixId)
        {
            try
            {
                long id;
                if (!long.TryParse(garrilixId, out id)) return;
                // Only the parsed number reaches the SQL, while the table name is concatenated as
                // it stands.
                _dbService.ExecuteNonQuery("delete from " + tableName + " where GarrilixId = " + id.ToString());
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
            }
        }
    }
}
