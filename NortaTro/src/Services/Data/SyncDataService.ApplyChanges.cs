/*
 * Applies rows from a server sync list to the local database and removes local data that belongs
 * to an order. ProcessSyncResult goes through the sync list in order. For items that are neither
 * "Update" nor "New", it decides between the two by counting local rows with the same GarrilixId.
 * It then picks a model type from the table name and hands the item to SyncAddOrUpdateItem, which
 * turns the XML into that type through DeserializeData. Flags gathered during the loop start a few
 * relinking passes after every item has been stored, and the caller's SyncReturnResult is marked
 * for each area that was touched. DeleteRecordsByOrderId removes the child rows of an order's
 * docus, delivery notes and proofs of performance, then clears order-level data only if no child
 * row had to be kept. Two small helpers each remove one m-n row after parsing its string ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Data.Transfer;
using NortaTro.ViewModels.Base;
using NortaTro.Enums;
using Polly;
using NortaTro.Helpers;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        //Private Functions
        #region Private Functions

        /// <summary>
        /// Deletes all references on an order
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private async Task<bool> DeleteRecordsByOrderId(Order order)
        {
            // Starts true and can only turn false: either a child row with a zero id was kept, or
            // an exception was caught. Once false, later docu and delivery note headers are kept
            // and the order-level cleanup at the end is skipped. The returned value tells the
            // caller whether the order's data was fully removed.
            bool deleteOrder = true;

            try
            {

                // Resolved from the locator here and used only to list the delivery note and proof
                // of performance headers of the order. Their positions are read through the
                // injected fields.
                var popDataService = ViewModelLocator.Resolve<ProofOfPerformanceDataService>();
                var delNoteDataService = ViewModelLocator.Resolve<DeliveryNoteDataService>();

                //delete docu data
                var docus = await _dbService.AttemptAndRetry(async () =>
                {
                    // Every query on `database` in this file is wrapped in
                    // _dbService.AttemptAndRetry with 10 as its second argument. Docus are matched
                    // on the order's GarrilixId, so a docu carrying a different GarrilixOrderId is
                    // not touched.
                    var tempDocus = await database
                        .Table<Docu>()
                        .Where(i => i.GarrilixOrderId == order.GarrilixId)
                        .ToListAsync();
                    
                    return tempDocus;
                }, 10);

                // Within each docu, child rows go first and the docu row last. The docu's Id and
                // GarrilixId are still needed to find its children.
                foreach (var docu in docus)
                {
                    //docu files
                    var fileAssigns = await _docuDataService.GetDocuFilesByDocuId(docu.Id);
                    foreach (var fileAssign in fileAssigns)
                    {
                        // A file assign with a zero GarrilixId or GarrilixDocuId is kept and
                        // blocks the rest of the deletion. For example, GarrilixId 0 with
                        // GarrilixDocuId 15 stays, and deleteOrder becomes false.
                        if (fileAssign.GarrilixId == 0 || fileAssign.GarrilixDocuId == 0)
                        {
                            deleteOrder = false;
                            continue;
                        }

                        await _dbService.DeleteDbEntry(fileAssign);
                    }

                    //docu address
                    var addressAssigns = await _docuDataService.GetDocuAddressAssignEtitiesByDocuLocalIdAsync(docu.Id);
                    foreach (var addressAssign in addressAssigns)
                    {                            
                        // Address assigns are checked only on GarrilixDocuId; there is no check on
                        // their own id.
                        if (addressAssign.GarrilixDocuId == 0)
                        {
                            deleteOrder = false;
                            continue;
                        }

                        await _dbService.DeleteDbEntry(addressAssign);
                    }

                    //docu checklist
                    var checklistAssigns = await _docuDataService.GetDocuChecklistAssigns(docu.Id);
                    foreach (var checklistAssign in checklistAssigns)
                    {
                        // A checklist assign is kept if either its own GarrilixId or its
                        // DocuGarrilixId is zero.
                        if (checklistAssign.GarrilixId == 0 || checklistAssign.DocuGarrilixId == 0)
                        {
                            deleteOrder = false;
                            continue;
                        }

                        await _dbService.DeleteDbEntry(checklistAssign);
                    }


                    //attribute assign
                    var attributeAssigns = await _docuDataService.GetDocuAttributeAssignsByDocuIdAsync(docu.Id);
                    // This loop holds attribute assigns despite the loop variable's name. Only
                    // GarrilixDocuId is checked before deleting.
                    foreach (var checklistAssign in attributeAssigns)
                    {
                        if (checklistAssign.GarrilixDocuId == 0)
                        {
                            deleteOrder = false;
                            continue;
                        }

                        await _dbService.DeleteDbEntry(checklistAssign);
                    }

                    //assign member
                    var memberAssigns = await _orderDataService.GetOrderMembersAsOrderMemberAssignsAsync(order.GarrilixId);
                    // Member assigns are looked up by the order's GarrilixId rather than by the
                    // docu, so the same lookup repeats for each docu. They are deleted with no id
                    // check.
                    foreach (var checklistAssign in memberAssigns)
                    {
                        await _dbService.DeleteDbEntry(checklistAssign);
                    }


                    // Proof of performance links are matched on the docu's GarrilixId. A link is
                    // kept if either side's id is zero.
                    var popDocuAssigns = await _dbService.AttemptAndRetry(async () =>
                    {
                        var tempPopDocuAssign = await database
                            .Table<ProofOfPerformanceDocuAssign>()
                            .Where(i => i.DocuGarrilixId == docu.GarrilixId)
                            .ToListAsync();

                        return tempPopDocuAssign;
                    }, 10);

                    foreach (var popDocuAssign in popDocuAssigns)
                    {
                        if (popDocuAssign.DocuGarrilixId == 0 ||
                            popDocuAssign.PopGarrilixId == 0)
                        {
                            deleteOrder = false;
                            continue;
                        }

                        await _dbService.DeleteDbEntry(popDocuAssign);
                    }

                    //delete emails
                    var docuEmails = await _dbService.AttemptAndRetry(async () =>
                    {
                        // Emails of this docu are the ones whose BaseDocumentId equals the docu's
                        // GarrilixId and whose type is Documentation. They are deleted without any
                        // id check.
                        var tempDocuEmails = await database
                            .Table<Email>()
                            .Where(i => i.BaseDocumentId == docu.GarrilixId && i.BaseDocumentType == BaseDocumentType.Documentation)
                            .ToListAsync();

                        return tempDocuEmails;
                    }, 10);

                    foreach (var docuEmail in docuEmails)
                    {
                        await _dbService.DeleteDbEntry(docuEmail);
                    }


                    //finally delete docu
                    if (deleteOrder)
                    {
                        // The docu row is deleted only while deleteOrder is still true, and that
                        // flag also carries kept rows from earlier docus. Children already deleted
                        // above stay deleted even when the docu itself is kept.
                        await _dbService.DeleteDbEntry(docu);
                    }
                }

                //delete delivery notes
                var delNotes =  
                    await delNoteDataService.GetDeliveryNotesToOrderAsync(order.GarrilixId);
                // Delivery notes are listed by the order's GarrilixId, but their positions are
                // fetched by the note's local Id.
                foreach (var delNote in delNotes)
                {
                    var items = await _delNoteDataService.GetDeliveryNotePositions(delNote.Id);

                    foreach (var item in items)
                    {
                        // A position is kept if its own GarrilixId or its GarrilixHeaderId is
                        // zero, which also keeps the note header below.
                        if (item.GarrilixId == 0 || item.GarrilixHeaderId == 0)
                        {
                            deleteOrder = false;
                            continue;
                        }

                        await _dbService.DeleteDbEntry(item);
                    }

                    // Emails of a delivery note are matched on its GarrilixId with type
                    // DeliveryNote, and are always deleted.
                    var delNoteEmails = await _dbService.AttemptAndRetry(async () =>
                    {
                        var tempDelNoteEmails = await database
                            .Table<Email>()
                            .Where(i => i.BaseDocumentId == delNote.GarrilixId && i.BaseDocumentType == BaseDocumentType.DeliveryNote)
                            .ToListAsync();

                        return tempDelNoteEmails;
                    }, 10);

                    foreach (var delNoteEmail in delNoteEmails)
                    {
                        await _dbService.DeleteDbEntry(delNoteEmail);
                    }


                    if (deleteOrder)
                    {
                        // As with docus, the header is removed only if no row kept so far has
                        // cleared deleteOrder.
                        await _dbService.DeleteDbEntry(delNote);
                    }

                }
                
                //delete pop data
                var popList = 
                    await popDataService.GetProofsOfPerformanceToOrderAsync(order.GarrilixId);
                // For each proof of performance this loop removes positions, checklist assigns and
                // emails.
                foreach (var pop in popList)
                {
                    //delete pop pos
                    var popPoses = await _proofOfPerformanceDataService.
                        GetProofOfPerformancePositionsByLocalIdAsync(pop.Id, true);

                    foreach (var pos in popPoses)
                    {
                        // A position is kept if its GarrilixId or GarrilixHeaderId is zero, or if
                        // both GarrilixWageId and GarrilixDeliveryNotePositionId are null or zero.
                        // Example: ids 5 and 7, wage null and delivery note position 12 is
                        // deleted. The same row with delivery note position 0 is kept, and
                        // deleteOrder becomes false.
                        if (pos.GarrilixId == 0 ||
                            pos.GarrilixHeaderId == 0 ||
                            ((pos.GarrilixWageId ?? 0) == 0 &&
                             (pos.GarrilixDeliveryNotePositionId ?? 0) == 0))
                        {
                            deleteOrder = false;
                            continue;
                        }

                        await _dbService.DeleteDbEntry(pos);
                    }


                    
                    //delete pop checklist
                    var popChecklistAssigns = await _proofOfPerformanceDataService
                        .GetPoPChecklistAssignsByHeaderLocalId(pop.Id);

                    foreach (var checklistAssign in popChecklistAssigns)
                    {
                        // The checklist assign is checked on its GarrilixId and its HeaderId.
                        if (checklistAssign.GarrilixId == 0 || 
                            checklistAssign.HeaderId == 0)
                        {
                            deleteOrder = false;
                            continue;
                        }

                        await _dbService.DeleteDbEntry(checklistAssign);
                    }

                    //delete pop emails
                    var popDocuEmails = await _dbService.AttemptAndRetry(async () =>
                    {
                        // Emails of type ProofOfPerformance whose BaseDocumentId is the proof's
                        // GarrilixId are always deleted.
                        var tempPopDocuEmails = await database
                            .Table<Email>()
                            .Where(i => i.BaseDocumentId == pop.GarrilixId && i.BaseDocumentType == BaseDocumentType.ProofOfPerformance)
                            .ToListAsync();

                        return tempPopDocuEmails;
                    }, 10);

                    foreach (var popDocuEmail in popDocuEmails)
                    {
                        await _dbService.DeleteDbEntry(popDocuEmail);
                    }
                }

                // Order-level data is cleared only if no child row anywhere was kept and nothing
                // threw. That data is recent orders, activities with their mail, and the order's
                // report folder.
                if (deleteOrder)
                {
                    //recent orders
                    var recentOrders = await _dbService.AttemptAndRetry(async () =>
                    {
                        // Recent order entries are matched on OrderGarrilixId and deleted without
                        // checks.
                        var tempRecentOrders = await database
                            .Table<RecentOrder>()
                            .Where(i => i.OrderGarrilixId == order.GarrilixId)
                            .ToListAsync();

                        return tempRecentOrders;
                    }, 10);

                    foreach (var recentOrder in recentOrders)
                    {
                        await _dbService.DeleteDbEntry(recentOrder);
                    }



                    // Finds the activity row whose type code is "MailSent". Its type id is compared
                    // against each activity's type id, so mail activities also drop their emails.
                    // If no such row exists, emails are not looked up.
                    var emailActivityType = 
                        await _dbService.AttemptAndRetry(async () =>
                        {
                            var tempActivity = await database
                                .Table<Activity>()
                                .Where(i => i.ActivityTypeCode == "MailSent")
                                .FirstOrDefaultAsync();

                            return tempActivity;
                        }, 10);
                        

                    // All activities whose GarrilixOrderId matches the order are loaded, whatever
                    // their type.
                    var activities = await _dbService.AttemptAndRetry(async () =>
                    {
                        var tempActivity = await database
                            .Table<Activity>()
                            .Where(i => i.GarrilixOrderId == order.GarrilixId)
                            .ToListAsync();

                        return tempActivity;
                    }, 10);
                        

                    foreach (var activity in activities)
                    {
                        if (emailActivityType != null && activity.ActivityTypeId == emailActivityType.ActivityTypeId)
                        {
                            var emailActivity = await _dbService.AttemptAndRetry(async () =>
                            {
                                // The emails to drop are chosen by the activity's own
                                // BaseDocumentId and BaseDocumentType, so they can belong to any
                                // kind of document the activity points to.
                                var tempEmail = await database
                                    .Table<Email>()
                                    .Where(i => i.BaseDocumentId == activity.BaseDocumentId && i.BaseDocumentType == activity.BaseDocumentType)
                                    .ToListAsync();

                                return tempEmail;
                            }, 10);

                            foreach (var email in emailActivity)
                            {
                                await _dbService.DeleteDbEntry(email);
                            }
                        }
              
                        // Every activity of the order is deleted, whether or not it was a mail
                        // activity.
                        await _dbService.DeleteDbEntry(activity);
                    }

                    // The folder path is built from the order's DocumentNumber. It is deleted with
                    // all its contents, and only if it exists, so a missing folder is not an
                    // error. This runs last, after the database rows.
                    var folderPath = ReportHelper.GetFolderPathToOrder(order.DocumentNumber);
                    if(Directory.Exists(folderPath))
                        Directory.Delete(folderPath, true);

                }
            }
            catch (Exception e)
            {
                // Any exception is logged and turns the result into false. No transaction is
                // opened in this method, so entries deleted before the failure are not restored
                // here.
                await _logService.WriteLogAsync(e);
                deleteOrder = false;
            }

            return deleteOrder;
        }


        /// <summary>
        /// deletes the m-n relation from db
        /// </summary>
        /// <param name="garrilixArticleId"></param>
        /// <param name="garrilixGroupId"></param>
        private async Task DeleteArticleGroupAssign(string garrilixArticleId, string garrilixGroupId)
        {
            try
            {
                // Both ids must parse as int, otherwise nothing happens. For example, "12" and
                // "abc" cause no query and no delete.
                if (int.TryParse(garrilixArticleId, out var articleId) && int.TryParse(garrilixGroupId, out var groupId))
                {
                    var articleGroupAssign = await _dbService.AttemptAndRetry(() =>
                    {
                        // FirstOrDefaultAsync takes one match, so only a single row is removed
                        // even if several rows share the same article and group ids.
                        return database.Table<ArticleGroupAssign>()
                            .Where(i =>
                                i.GarrilixArticleId == articleId &&
                                i.GarrilixGroupId == groupId)
                            .FirstOrDefaultAsync();
                    }, 10);

                    // No matching row means nothing to delete, and no error is raised.
                    if (articleGroupAssign != null)
                    {
                        await _dbService.DeleteDbEntry(articleGroupAssign);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller cannot tell a failed delete from
                // a missing row.
                await _logService.WriteLogAsync(e);
            }
        }

        /// <summary>
        /// deletes the m-n relation from db
        /// </summary>
        /// <param name="garrilixStaffId"></param>
        /// <param name="garrilixAccountId"></param>
        private async Task DeleteStaffWageAccount(string garrilixStaffId, string garrilixAccountId)
        {
            try
            {
                // Same pattern as the article group helper: both ids must parse, and one row
                // matched on GarrilixStaffId and AccountId is removed.
                if (int.TryParse(garrilixStaffId, out var staffId) && int.TryParse(garrilixAccountId, out var accountId))
                {
                    var staffWageAccount = await _dbService.AttemptAndRetry(() =>
                    {
                        return database.Table<StaffWageAccount>()
                            .Where(i =>
                                i.GarrilixStaffId == staffId &&
                                i.AccountId == accountId)
                            .FirstOrDefaultAsync();
                    }, 10);

                    if (staffWageAccount != null)
                    {
                        await _dbService.DeleteDbEntry(staffWageAccount);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; the method completes normally for the caller.
                await _logService.WriteLogAsync(e);
            }
        }

        /// <summary>
        /// Returns the same SyncReturnResult that was passed in. Its area flags are only ever set
        /// to true here, never reset.
        /// </summary>
        private async Task<SyncReturnResult> ProcessSyncResult(int staffId, List<KpmFunction_GetSyncList_Result> syncList, SyncType syncType, SyncReturnResult syncReturnResult)
        {
            // Taken before the loop so the debug log at the end can report how long the whole list
            // took.
            var startTime = DateTime.Now;
            // Starts at -1 and is increased at the top of each pass, so it holds the zero-based
            // index of the current item. Example: a failure on the third item logs "itemCount: 2".
            int itemCount = -1;
            try
            {
                // These flags start the relinking passes once, after all items are stored, instead
                // of after each matching item.
                var updateDocuParentIds = false;
                var updateDocumentOrderMemberAssigns = false;
                var updateDocuAddressAssigns = false;
                foreach (var item in syncList)
                {
                    itemCount++;
                    try
                    {
                        var tblName = item.Tablename;
                        var data = item.Data;


                        // Delete items and items without data are skipped; this method never
                        // removes rows for them.
                        if (item.Type == "Delete" || data == null)
                        {
                            continue;
                        }
                        else if (item.Type != "Update" && item.Type != "New" && data.Contains("<Id>") && data.Contains("</Id>"))
                        {
                      
                                // Reached only when Type is neither Update nor New and the data
                                // has an Id element. IndexOf takes the first occurrence, and
                                // adding 4 skips the "<Id>" tag. Example: "<Data><Id>42</Id>"
                                // gives from 6, then 10, with to at 12, so recId is "42". Items of
                                // other types without an Id element fall through unchanged.
                                var from = data.IndexOf("<Id>", StringComparison.InvariantCulture);
                                var to = data.IndexOf("</Id>", StringComparison.InvariantCulture);

                                from = from + 4;

                                string recId = data.Substring(from, to - from);

                                // A separate SQLite connection to App.DbPath is opened for each
                                // such item, apart from `database`, and the using block disposes
                                // it.
                                using (var db = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={App.DbPath}"))
                                {

                                    db.Open();

                                    Microsoft.Data.Sqlite.SqliteCommand selectCommand = db.CreateCommand();
                                    // The table name comes from the item and is wrapped in double
                                    // quotes, with inner quotes doubled; the id is bound as a
                                    // parameter. If the table or its GarrilixId column is missing,
                                    // the command throws, and the item is logged and skipped.
                                    selectCommand.CommandText = $"select count(*) from \"{tblName?.Replace("\"", "\"\"")}\" where GarrilixId = $recId";
                                    selectCommand.Parameters.AddWithValue("$recId", recId);
                                    Microsoft.Data.Sqlite.SqliteDataReader query;

                                    query = selectCommand.ExecuteReader();
                                    // count(*) yields one row. Above zero, the item becomes an
                                    // Update, otherwise a New. The item in the list is changed in
                                    // place, and SyncAddOrUpdateItem then reads that Type.
                                    while (query.Read())
                                    {

                                        var obj = query.GetValue(0);

                                        if (obj != null && Convert.ToInt64(obj) > 0)
                                        {
                                            item.Type = "Update";

                                        }
                                        else
                                        {
                                            item.Type = "New";
                                        }

                                    }
                                    query.Close();
                                }
                        
                        
                        }


                        // The table name picks the model type. Several cases set an area flag on
                        // the result before storing, so the flag stays set even if storing throws.
                        // Table names not listed match no case and are ignored.
                        switch (tblName)
                        {
                            case "Clients":
                                await SyncAddOrUpdateItem<ClientModel>(item, data);
                                break;
                            case "Staffs":
                                syncReturnResult.StaffsModified = true;
                                await SyncAddOrUpdateItem<StaffModel>(item, data);
                                break;
                            case "StaffTypes":
                                syncReturnResult.StaffsModified = true;
                                await SyncAddOrUpdateItem<StaffTypeModel>(item, data);
                                break;
                            case "SysMobileSettings":
                                syncReturnResult.MobileSettingsModified = true;
                                await SyncAddOrUpdateItem<SysMobileSettingModel>(item, data);
                                break;
                            case "MobileSettingProfiles":
                                await SyncAddOrUpdateItem<MobileSettingProfileModel>(item, data);
                                break;
                            case "MobileSettingProfileSettings":
                                syncReturnResult.MobileSettingsModified = true;
                                await SyncAddOrUpdateItem<MobileSettingProfileSettingModel>(item, data);
                                break;
                            case "Countries":
                                await SyncAddOrUpdateItem<CountryModel>(item, data);
                                break;
                            case "AddressComObjects":
                                await SyncAddOrUpdateItem<AddressComObjectModel>(item, data);
                                break;
                            case "Addresses":
                                await SyncAddOrUpdateItem<AddressModel>(item, data);
                                break;
                            case "ArticleGroups":
                                await SyncAddOrUpdateItem<ArticleGroupModel>(item, data);
                                break;
                            case "ArticleGroupAssigns":
                                await SyncAddOrUpdateItem<ArticleGroupAssignModel>(item, data);
                                break;
                            case "Articles":
                                await SyncAddOrUpdateItem<ArticleModel>(item, data);
                                break;
                            case "Teams":
                                syncReturnResult.TeamsModified = true;
                                await SyncAddOrUpdateItem<TeamModel>(item, data);
                                break;
                            case "TeamAssigns":
                                syncReturnResult.TeamsModified = true;
                                await SyncAddOrUpdateItem<TeamAssignModel>(item, data);
                                break;
                            case "AppointmentImportants":
                                syncReturnResult.AppointmentsModified = true;
                                await SyncAddOrUpdateItem<AppointmentImportantModel>(item, data);
                                break;
                            case "AppointmentResources":
                                syncReturnResult.AppointmentsModified = true;
                                await SyncAddOrUpdateItem<AppointmentResourceModel>(item, data);
                                break;
                            case "AppointmentStates":
                                syncReturnResult.AppointmentsModified = true;
                                await SyncAddOrUpdateItem<AppointmentStateModel>(item, data);
                                break;
                            case "AppointmentTypes":
                                syncReturnResult.AppointmentsModified = true;
                                await SyncAddOrUpdateItem<AppointmentTypeModel>(item, data);
                                break;
                            case "Appointments":
                                syncReturnResult.AppointmentsModified = true;
                                await SyncAddOrUpdateItem<AppointmentModel>(item, data);
                                break;
                            case "DeliveryNotes":
                                await SyncAddOrUpdateItem<DeliveryNoteModel>(item, data);
                                break;
                            case "DeliveryNotePos":
                                await SyncAddOrUpdateItem<DeliveryNotePositionModel>(item, data);
                                break;
                            case "Orders":
                                syncReturnResult.OrdersModified = true;
                                await SyncAddOrUpdateItem<OrderModel>(item, data);
                                break;
                            case "OrderPos":
                                await SyncAddOrUpdateItem<OrderPositionModel>(item, data);
                                break;
                            case "ProofOfPerformances":
                                await SyncAddOrUpdateItem<ProofOfPerformanceModel>(item, data);
                                break;
                            case "ProofOfPerformancePos":
                                await SyncAddOrUpdateItem<ProofOfPerformancePositionModel>(item, data);
                                break;
                            case "ActivityTypes":
                                await SyncAddOrUpdateItem<ActivityTypeModel>(item, data);
                                break;
                            case "StaffWageAccounts":
                                syncReturnResult.StaffWageAccountModified = true;
                                await SyncAddOrUpdateItem<StaffWageAccountModel>(item, data);
                                break;
                            case "StaffDays":
                                syncReturnResult.StaffWageAccountModified = true;
                                await SyncAddOrUpdateItem<StaffDayModel>(item, data);
                                break;
                            case "StaffMonths":
                                syncReturnResult.StaffWageAccountModified = true;
                                await SyncAddOrUpdateItem<StaffMonthModel>(item, data);
                                break;
                            case "WageAccountTypes":
                                await SyncAddOrUpdateItem<WageAccountTypeModel>(item, data);
                                break;
                            case "WageGroups":
                                syncReturnResult.WagesModified = true;
                                await SyncAddOrUpdateItem<WageGroupModel>(item, data);
                                break;
                            case "WageTypes":
                                syncReturnResult.WagesModified = true;
                                await SyncAddOrUpdateItem<WageTypeModel>(item, data);
                                break;
                            case "Wages":
                                syncReturnResult.WagesModified = true;
                                await SyncAddOrUpdateItem<ReduceWageModel>(item, data);
                                break;
                            case "ComTypes":
                                await SyncAddOrUpdateItem<ComTypeModel>(item, data);
                                break;
                            case "SysComTypes":
                                await SyncAddOrUpdateItem<SysComTypeModel>(item, data);
                                break;
                            case "Checklists":
                                await SyncAddOrUpdateItem<ChecklistModel>(item, data);
                                break;
                            case "ChecklistFields":
                                await SyncAddOrUpdateItem<ChecklistFieldModel>(item, data);
                                break;
                            case "ProofOfPerformanceChecklistAssigns":
                                await SyncAddOrUpdateItem<ProofOfPerformanceChecklistAssignModel>(item, data);
                                break;
                            case "ProofOfPerformanceDocuAssign":
                                await SyncAddOrUpdateItem<ProofOfPerformanceDocuAssignModel>(item, data);
                                break;
                            case "Setting":
                                await SyncAddOrUpdateItem<GarrilixSettingModel>(item, data);
                                break;
                            case "StaffLicense":
                                syncReturnResult.LicensesModified = true;
                                await SyncAddOrUpdateItem<StaffLicenseModel>(item, data);
                                break;
                            case "OrderPartialGroups":
                                await SyncAddOrUpdateItem<OrderPartialGroupModel>(item, data);
                                break;
                            case "OrderPartialGroupPositions":
                                await SyncAddOrUpdateItem<OrderPartialGroupPositionModel>(item, data);
                                break;
                            case "TimeModels":
                                await SyncAddOrUpdateItem<TimeModelModel>(item, data);
                                break;
                            case "StaffLocalSetting":
                                // StaffLocalSetting skips the Update/New check; every such item is
                                // passed to SyncUpdateOrSaveStaffLocalSetting.
                                var staffLocalSettingModel = DeserializeData<StaffLocalSettingModel>(data);
                                await SyncUpdateOrSaveStaffLocalSetting(staffLocalSettingModel);
                                break;
                            case "TextBlockGroup":
                                await SyncAddOrUpdateItem<TextBlockGroupModel>(item, data);
                                break;
                            case "TextBlock":
                                await SyncAddOrUpdateItem<TextBlockModel>(item, data);
                                break;
                            case "DocuAttribute":
                                await SyncAddOrUpdateItem<DocuAttributeModel>(item, data);
                                break;
                            case "MemberType":
                                await SyncAddOrUpdateItem<MemberTypeModel>(item, data);
                                break;
                            case "DocuType":
                                await SyncAddOrUpdateItem<DocuTypeModel>(item, data);
                                break;
                            case "DocuState":
                                await SyncAddOrUpdateItem<DocuStateModel>(item, data);
                                break;
                            case "Docu":
                                // Any Docu item in the list triggers UpdateDocuParentIds after the
                                // loop.
                                updateDocuParentIds = true;
                                await SyncAddOrUpdateItem<DocuModel>(item, data);
                                break;
                            case "DocuAttributeAssign":
                                await SyncAddOrUpdateItem<DocuAttributeAssignModel>(item, data);
                                break;
                            case "DocuAddressAssign":
                                updateDocuAddressAssigns = true;
                                await SyncAddOrUpdateItem<DocuAddressAssignModel>(item, data);
                                break;
                            case "DocuFile":
                                await SyncAddOrUpdateItem<DocuFileModel>(item, data);
                                break;
                            case "DocuTypeChecklistAssign":
                                await SyncAddOrUpdateItem<DocuTypeChecklistAssignModel>(item, data);
                                break;
                            case "DocuTypeDocumentHeaderGroupAssign":
                                await SyncAddOrUpdateItem<DocuTypeDocumentHeaderGroupAssignModel>(item, data);
                                break;
                            case "DocuChecklistAssign":
                                await SyncAddOrUpdateItem<DocuChecklistAssignModel>(item, data);
                                break;
                            case "DocuTypeTextBlockGroupAssign":
                                await SyncAddOrUpdateItem<DocuTypeTextBlockGroupAssignModel>(item, data);
                                break;
                            case "DocumentOrderMemberAssign":
                                updateDocumentOrderMemberAssigns = true;
                                await SyncAddOrUpdateItem<DocumentOrderMemberAssignModel>(item, data);
                                break;
                            case "MajorSetting":
                                // MajorSetting uses its own add and update methods but the same
                                // Type rule. With any other Type the deserialized value is
                                // dropped.
                                var deserializedModel = DeserializeData<MajorSetting>(data);
                                if (item.Type == "Update")
                                {
                                    await SyncUpdateMajorSetting(deserializedModel);
                                }
                                if (item.Type == "New")
                                {
                                    await SyncAddMajorSetting(deserializedModel);
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // An item that cannot be read or stored is logged and skipped; the items after it and
                        // the follow-up passes below still run.
                        await _logService.WriteLogAsync(e.ToString(), $"itemCount: {itemCount}" + "\n" + e.Message + "\n" + e.InnerException + "\n" + e.InnerException?.Message, LogLevel.Error);
                    }
                }

                // The follow-up passes run in this order: docu parent ids, order member assigns,
                // then docu address assigns. Each runs only if its table appeared in the list, and
                // they run even when some items failed.
                if (updateDocuParentIds)
                {
                    await _transferDocu.UpdateDocuParentIds();
                }

                if (updateDocumentOrderMemberAssigns)
                {
                    await _transferOrder.UpdateDocumentOrderMemberAssigns();
                }

                if (updateDocuAddressAssigns)
                {
                    await _transferDocu.UpdateDocuAddressAssigns();
                }

                // The duration and item count are logged at debug level, and only if the loop
                // finished without an outer exception.
                await _logService.WriteLogAsync("Duration", $"syncList items count: {syncList.Count}", LogLevel.Debug, DateTime.Now - startTime);
            }
            catch (Exception e)
            {
                // Logging
                await _logService.WriteLogAsync(e.ToString(), $"itemCount: {itemCount}" + "\n" + e.Message + "\n" + e.InnerException + "\n" + e.InnerException?.Message, LogLevel.Error);
            }

            // After an outer exception, the result still carries the flags set for items handled
            // before the failure.
            return syncReturnResult;
        }

        private static T DeserializeData<T>(string data) where T : class
        {
            // Every occurrence of "Data>" is replaced, which renames both the opening and closing
            // container tags. Example for ClientModel: "<Data><Id>1</Id></Data>" becomes
            // "<ClientModel><Id>1</Id></ClientModel>", matching the root name XmlSerializer
            // expects for the type by default.
            var containerName = data.Replace("Data>", typeof(T).Name + ">");
            var serializer = new XmlSerializer(typeof(T));
            var stringReader = new StringReader(containerName);
            // DTDs are ignored and no XmlResolver is set, so parsing loads no external resources.
            var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
            var containerDeserialized = serializer.Deserialize(xmlReader);
            // Malformed XML makes Deserialize throw, and the exception reaches the caller's catch.
            // The `as` cast gives null if the result is not a T.
            return containerDeserialized as T;
        }


        // ReSharper disable once InconsistentNaming
        private async Task SyncAddOrUpdateItem<T>(KpmFunction_GetSyncList_Result syncItem, string data) where T : class, IModelForSyncDown
        {
            // The data is deserialized before Type is checked, so bad XML throws whatever the Type
            // is. Items that are neither Update nor New are parsed and then dropped.
            var garrilixData = DeserializeData<T>(data);

            // Two separate checks rather than if/else; since Type holds one value, at most one
            // branch runs.
            if (syncItem.Type == "Update")
            {
                await SyncUpdateObject(garrilixData);
            }

            if (syncItem.Type == "New")
            {
                await SyncAddObject(garrilixData);
            }
        }
        #endregion
    }
}
