/*
 * Writes rows received during a sync down into the local database, as one part of the partial
 * SyncDataService. New rows go through SyncAddObject, which converts the model to an entity,
 * inserts it and then runs follow-up hooks: a notification for appointments, and for docus an
 * update of GarrilixParentId on matching local docus plus a reset of activity and mail state.
 * Changed rows go through SyncUpdateObject, which picks a per-type update method from the name of
 * the generic type. The per-type methods shown here find the local row by a Garrilix id or a
 * composite of ids through _dbService.AttemptAndRetry, copy the server values onto it and write it
 * back with UpdateDbEntry. Every method shown, except SyncUpdateObject and SyncAddMajorSetting,
 * catches its exceptions and writes them to _logService instead of rethrowing.
 */
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Exceptions;
using NortaTro.Models;
using NortaTro.Models.Interfaces;
using NortaTro.ViewModels.Base;
using Polly;
using System;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        #region Add and Update
        /// <summary>
        /// Inserts one model received from the sync as a new local row, then runs type-specific
        /// follow-up work on the converted entity. The model does its own conversion and is handed
        /// the database service, so it can look up related local rows while it builds the entity.
        /// </summary>
        private async Task SyncAddObject<T>(T modelFromSync) where T : IModelForSyncDown
        {
            try
            {
                // The result is typed as object. The hooks below test its runtime type, so the
                // same method serves every model type.
                var convertedObj = await modelFromSync.ConvertToEntityFromSync(_dbService);

                // A null conversion result is not inserted. Type patterns never match null, so
                // neither hook below runs for it either.
                if (convertedObj != null)
                {
                    // The insert comes before the hooks, so the hooks run only after the new row
                    // has been written, and only if that write did not throw.
                    await _dbService.InsertDbEntry<object>(convertedObj);
                }

                #region Special Hooks 

                //Special hook for appointments
                if (convertedObj is Appointment appointmentFromHook)
                {
                    // The appointment service is resolved from the locator each time an
                    // appointment arrives, not held in a field of this class.
                    var appointmentService = ViewModelLocator.Resolve<AppointmentDataService>();

                    // The notification is raised only on this insert path. SyncUpdateObject routes
                    // appointment updates to SyncUpdateAppointment and raises no notification
                    // here.
                    await appointmentService.ShowNotificationForNewAppointment(appointmentFromHook);
                }

                //Special hook for Docus
                if (convertedObj is Docu convertedDocuValue)
                {
                    // Looks up local docus by the new docu's GarrilixId and sets GarrilixParentId
                    // on each match to that same id. The lookup runs through the retry wrapper;
                    // the per-row updates below do not.
                    var parentDocus = await _dbService.AttemptAndRetry(() => _dbService.GetDocusByGarrilixIdAsync(convertedDocuValue.GarrilixId));

                    // When the lookup returns no rows, the loop body never runs and no row is
                    // updated.
                    foreach (var docu in parentDocus)
                    {
                        // Every matched docu gets the same value, the new docu's GarrilixId. For
                        // example, a new docu with GarrilixId 42 sets GarrilixParentId = 42 on
                        // each local docu the lookup returned for 42.
                        docu.GarrilixParentId = convertedDocuValue.GarrilixId;
                        // Each matched docu is written back on its own. If one update throws, the
                        // rows before it stay changed, the rest are skipped, and the state reset
                        // below does not run.
                        await _dbService.UpdateDbEntry(docu);
                    }

                    // This runs after the relinking above and works from the new docu's local
                    // ParentId, not from its GarrilixId.
                    await LocalActivityStateHelper<Docu>.ResetActivityAndMailStateFromParentDocus(convertedDocuValue.ParentId);
                }

                #endregion 
            }
            catch (Exception ex)
            {
                // The exception is logged with the generic type's name and this method's name,
                // then swallowed. The returned task completes normally, so the caller cannot tell
                // a failed insert from a successful one.
                await _logService.WriteLogAsync(ex, typeof(T).Name, "SyncAddObject");
            }
        }

        /// <summary>
        /// Routes an updated model to the update method for its type. The route depends on the
        /// compile-time type argument T, not on the object's runtime type. If a caller holds the
        /// model as IModelForSyncDown, T is the interface, its name matches no case, and the
        /// default branch throws.
        /// </summary>
        private async Task SyncUpdateObject<T>(T modelFromSync) where T : IModelForSyncDown
        {
            // The cases compare plain type names without the namespace. Each case then uses "as"
            // to cast to the type whose name matched.
            switch (typeof(T).Name)
            {
                case nameof(ClientModel):
                    // Each case awaits its update method and then breaks. Only one method runs for
                    // any given model.
                    await SyncUpdateClient(modelFromSync as ClientModel);
                    break;
                case nameof(StaffModel):
                    await SyncUpdateStaff(modelFromSync as StaffModel);
                    break;
                case nameof(StaffTypeModel):
                    await SyncUpdateStaffType(modelFromSync as StaffTypeModel);
                    break;
                case nameof(SysMobileSettingModel):
                    await SyncUpdateSysMobileSettings(modelFromSync as SysMobileSettingModel);
                    break;
                case nameof(MobileSettingProfileModel):
                    await SyncUpdateMobileSettingProfiles(modelFromSync as MobileSettingProfileModel);
                    break;
                case nameof(MobileSettingProfileSettingModel):
                    await SyncUpdateMobileSettingProfileSettings(modelFromSync as MobileSettingProfileSettingModel);
                    break;
                case nameof(CountryModel):
                    await SyncUpdateCountry(modelFromSync as CountryModel);
                    break;

                case nameof(AddressComObjectModel):
                    await SyncUpdateAddressComObject(modelFromSync as AddressComObjectModel);
                    break;

                case nameof(AddressModel):
                    await SyncUpdateAddress(modelFromSync as AddressModel);
                    break;

                case nameof(ArticleGroupModel):
                    await SyncUpdateArticleGroup(modelFromSync as ArticleGroupModel);
                    break;

                case nameof(ArticleGroupAssignModel):
                    await SyncUpdateArticleGroupAssign(modelFromSync as ArticleGroupAssignModel);
                    break;

                case nameof(ArticleModel):
                    await SyncUpdateArticle(modelFromSync as ArticleModel);
                    break;

                case nameof(TeamModel):
                    await SyncUpdateTeam(modelFromSync as TeamModel);
                    break;

                case nameof(TeamAssignModel):
                    await SyncUpdateTeamAssign(modelFromSync as TeamAssignModel);
                    break;

                case nameof(AppointmentImportantModel):
                    await SyncUpdateAppointmentImportant(modelFromSync as AppointmentImportantModel);
                    break;

                case nameof(AppointmentResourceModel):
                    await SyncUpdateAppointmentResource(modelFromSync as AppointmentResourceModel);
                    break;

                case nameof(AppointmentStateModel):
                    await SyncUpdateAppointmentState(modelFromSync as AppointmentStateModel);
                    break;

                case nameof(AppointmentTypeModel):
                    await SyncUpdateAppointmentType(modelFromSync as AppointmentTypeModel);
                    break;

                // Only SyncUpdateAppointment is called here. The new-appointment notification from
                // SyncAddObject is not repeated for updates.
                case nameof(AppointmentModel):
                    await SyncUpdateAppointment(modelFromSync as AppointmentModel);
                    break;

                case nameof(DeliveryNoteModel):
                    await SyncUpdateDeliveryNote(modelFromSync as DeliveryNoteModel);
                    break;

                case nameof(DeliveryNotePositionModel):
                    await SyncUpdateDeliveryNotePosition(modelFromSync as DeliveryNotePositionModel);
                    break;

                case nameof(OrderModel):
                    await SyncUpdateOrder(modelFromSync as OrderModel);
                    break;

                case nameof(OrderPositionModel):
                    await SyncUpdateOrderPosition(modelFromSync as OrderPositionModel);
                    break;

                case nameof(ProofOfPerformanceModel):
                    await SyncUpdateProofOfPerformance(modelFromSync as ProofOfPerformanceModel);
                    break;

                case nameof(ProofOfPerformancePositionModel):
                    await SyncUpdateProofOfPerformancePosition(modelFromSync as ProofOfPerformancePositionModel);
                    break;

                case nameof(ActivityTypeModel):
                    await SyncUpdateActivityType(modelFromSync as ActivityTypeModel);
                    break;

                case nameof(StaffWageAccountModel):
                    await SyncUpdateStaffWageAccount(modelFromSync as StaffWageAccountModel);
                    break;

                case nameof(StaffDayModel):
                    await SyncUpdateStaffDay(modelFromSync as StaffDayModel);
                    break;

                case nameof(StaffMonthModel):
                    await SyncUpdateStaffMonth(modelFromSync as StaffMonthModel);
                    break;

                case nameof(WageAccountTypeModel):
                    await SyncUpdateWageAccountTypes(modelFromSync as WageAccountTypeModel);
                    break;

                case nameof(WageGroupModel):
                    await SyncUpdateWageGroups(modelFromSync as WageGroupModel);
                    break;

                case nameof(WageTypeModel):
                    await SyncUpdateWageTypes(modelFromSync as WageTypeModel);
                    break;

                // ReduceWageModel is routed to SyncUpdateWage. This case label and its method name
                // differ, unlike most of the others.
                case nameof(ReduceWageModel):
                    await SyncUpdateWage(modelFromSync as ReduceWageModel);
                    break;

                case nameof(ComTypeModel):
                    await SyncUpdateComType(modelFromSync as ComTypeModel);
                    break;

                case nameof(SysComTypeModel):
                    await SyncUpdateSysComType(modelFromSync as SysComTypeModel);
                    break;

                case nameof(ChecklistModel):
                    await SyncUpdateChecklist(modelFromSync as ChecklistModel);
                    break;

                case nameof(ChecklistFieldModel):
                    await SyncUpdateChecklistField(modelFromSync as ChecklistFieldModel);
                    break;

                case nameof(ProofOfPerformanceChecklistAssignModel):
                    await SyncUpdateProofOfPerformanceChecklistAssign(modelFromSync as ProofOfPerformanceChecklistAssignModel);
                    break;

                case nameof(ProofOfPerformanceDocuAssignModel):
                    await SyncUpdateProofOfPerformanceDocuAssign(modelFromSync as ProofOfPerformanceDocuAssignModel);
                    break;

                case nameof(GarrilixSettingModel):
                    await SyncUpdateGarrilixSetting(modelFromSync as GarrilixSettingModel);
                    break;

                case nameof(StaffLicenseModel):
                    await SyncUpdateStaffLicense(modelFromSync as StaffLicenseModel);
                    break;

                case nameof(OrderPartialGroupModel):
                    await SyncUpdateOrderPartialGroup(modelFromSync as OrderPartialGroupModel);
                    break;

                case nameof(OrderPartialGroupPositionModel):
                    await SyncUpdateOrderPartialGroupPosition(modelFromSync as OrderPartialGroupPositionModel);
                    break;

                case nameof(TimeModelModel):
                    await SyncUpdateTimeModel(modelFromSync as TimeModelModel);
                    break;

                case nameof(TextBlockGroupModel):
                    await SyncUpdateTextBlockGroup(modelFromSync as TextBlockGroupModel);
                    break;

                case nameof(TextBlockModel):
                    await SyncUpdateTextBlock(modelFromSync as TextBlockModel);
                    break;

                case nameof(DocuAttributeModel):
                    await SyncUpdateDocuAttribute(modelFromSync as DocuAttributeModel);
                    break;

                #region Member Type

                case nameof(MemberTypeModel):
                    await SyncUpdateMemberType(modelFromSync as MemberTypeModel);
                    break;

                #endregion
                #region Docu Type

                case nameof(DocuTypeModel):
                    await SyncUpdateDocuType(modelFromSync as DocuTypeModel);
                    break;

                #endregion
                #region Docu State

                case nameof(DocuStateModel):
                    await SyncUpdateDocuState(modelFromSync as DocuStateModel);
                    break;

                #endregion
                #region Docu

                case nameof(DocuModel):
                    // The docu update is a plain call to SyncUpdateDocu. The GarrilixParentId
                    // relinking and state reset done by SyncAddObject for new docus are not run
                    // from this method.
                    await SyncUpdateDocu(modelFromSync as DocuModel);
                    break;
                #endregion

                #region Docu Attribute Assign

                case nameof(DocuAttributeAssignModel):
                    await SyncUpdateDocuAttributeAssign(modelFromSync as DocuAttributeAssignModel);
                    break;

                #endregion

                #region Docu Address Assign

                case nameof(DocuAddressAssignModel):
                    await SyncUpdateDocuAddressAssign(modelFromSync as DocuAddressAssignModel);
                    break;

                #endregion

                case nameof(DocuFileModel):
                    await SyncUpdateDocuFile(modelFromSync as DocuFileModel);
                    break;

                case nameof(DocuTypeChecklistAssignModel):
                    await SyncUpdateDocuTypeChecklistAssign(modelFromSync as DocuTypeChecklistAssignModel);
                    break;

                case nameof(DocuTypeDocumentHeaderGroupAssignModel):
                    await SyncUpdateDocuTypeDocumentHeaderGroupAssign(modelFromSync as DocuTypeDocumentHeaderGroupAssignModel);
                    break;

                case nameof(DocuChecklistAssignModel):
                    await SyncUpdateDocuChecklistAssign(modelFromSync as DocuChecklistAssignModel);
                    break;

                case nameof(DocumentOrderMemberAssignModel):
                    await SyncUpdateDocumentOrderMemberAssign(modelFromSync as DocumentOrderMemberAssignModel);
                    break;

                case nameof(DocuTypeTextBlockGroupAssignModel):
                    await SyncUpdateDocuTypeTextBlockGroupAssign(modelFromSync as DocuTypeTextBlockGroupAssignModel);
                    break;

                default:
                    // Unlike the per-type methods, this exception is not caught here. It reaches
                    // the caller, with the unmatched type name as its message.
                    throw new NotImplementedException(typeof(T).Name);
            }
        }

        /// <summary>
        /// Builds a fresh MajorSetting from the given one and inserts it as a new row. Only the
        /// properties listed below are copied. Every other property of the new object keeps its
        /// default value.
        /// </summary>
        private async Task SyncAddMajorSetting(MajorSetting garrilixSetting)
        {
            var majorSetting = new MajorSetting
            {
                ClientId = garrilixSetting.ClientId,
                Created = garrilixSetting.Created,
                CreateUserId = garrilixSetting.CreateUserId,
                dValue = garrilixSetting.dValue,
                SettingId = garrilixSetting.SettingId,
                ModTime = garrilixSetting.ModTime,
                ModUserId = garrilixSetting.ModUserId,
                nValue = garrilixSetting.nValue,
                UserId = garrilixSetting.UserId,
                Value = garrilixSetting.Value
            };

            // No existing row is looked up first, so calling this twice with the same setting
            // inserts two rows.
            await _dbService.InsertDbEntry(majorSetting);
        }
        #endregion

        #region DocuTypeChecklistAssign

        /// <summary>
        /// The assign is matched on the composite of DocuType, Checklist and Client Garrilix ids
        /// rather than on a GarrilixId of its own.
        /// </summary>
        private async Task SyncUpdateDocuTypeChecklistAssign(DocuTypeChecklistAssignModel model)
        {
            // This method does not log a type name or method name, unlike SyncAddObject. The
            // exception alone is logged.
            try
            {
                // Attempt to retrieve matching assign
                var assign = await _dbService.AttemptAndRetry(() => database.Table<DocuTypeChecklistAssign>().Where(i => i.DocuTypeGarrilixId == model.DocuTypeId && i.ChecklistGarrilixId == model.ChecklistId && i.ClientId == model.ClientId).FirstOrDefaultAsync());

                if (assign != null)
                {
                    // The three values written here are the same values the row was matched on.
                    // The update therefore leaves these columns as they were and only writes the
                    // row back.
                    assign.ClientId = model.ClientId;
                    assign.DocuTypeGarrilixId = model.DocuTypeId;
                    assign.ChecklistGarrilixId = model.ChecklistId;
                }

                await _dbService.UpdateDbEntry(assign);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion
        #region DocuTypeDocumentHeaderGroupAssign

        /// <summary>
        /// Updates a DocuTypeDocumentHeaderGroupAssign found by the composite of DocuType,
        /// DocumentHeaderGroup and Client ids. Like the checklist assign above, it has no
        /// GarrilixId of its own to match on.
        /// </summary>
        private async Task SyncUpdateDocuTypeDocumentHeaderGroupAssign(DocuTypeDocumentHeaderGroupAssignModel model)
        {
            try
            {
                // Attempt to retrieve matching assign
                var assign = await _dbService.AttemptAndRetry(() => database.Table<DocuTypeDocumentHeaderGroupAssign>().Where(i => i.DocuTypeGarrilixId == model.DocuTypeId && i.DocumentHeaderGroupGarrilixId == model.DocumentHeaderGroupId && i.ClientId == model.ClientId).FirstOrDefaultAsync());

                if (assign != null)
                {
                    // These values equal the match criteria, so the stored key columns do not
                    // change.
                    assign.ClientId = model.ClientId;
                    assign.DocuTypeGarrilixId = model.DocuTypeId;
                    assign.DocumentHeaderGroupGarrilixId = model.DocumentHeaderGroupId;
                }

                await _dbService.UpdateDbEntry(assign);
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed, so SyncUpdateObject continues as if the update
                // had succeeded.
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion
        #region DocuChecklistAssign

        /// <summary>
        /// The assign is matched by its own GarrilixId. The local foreign keys are then resolved
        /// again from the Garrilix ids.
        /// </summary>
        private async Task SyncUpdateDocuChecklistAssign(DocuChecklistAssignModel assignModel)
        {
            try
            {
                // Attempt to retrieve matching assign
                var existingAssign = await _dbService.AttemptAndRetry(()=> database.Table<DocuChecklistAssign>().Where(i => i.GarrilixId == assignModel.Id).FirstOrDefaultAsync());

                if (existingAssign != null)
                {
                    // The Garrilix ids have to be copied before the lookups below, because those
                    // lookups read them back from existingAssign rather than from assignModel.
                    existingAssign.ChecklistGarrilixId = assignModel.ChecklistId;
                    existingAssign.DocuGarrilixId = assignModel.DocuId;
                    existingAssign.FieldGarrilixId = assignModel.FieldId;
                    existingAssign.Fieldname = assignModel.Fieldname;
                    existingAssign.ValueBinary = assignModel.ValueBinary;
                    existingAssign.ValueBinaryType = assignModel.ValueBinaryType;
                    existingAssign.ValueCharacter = assignModel.ValueCharacter;
                }

                // The local ChecklistId, DocuId and FieldId are each resolved separately by
                // Garrilix id. These lookups call GetItemByGarrilixIdAsync directly, without the
                // AttemptAndRetry wrapper.
                var checklist = await _dbService.GetItemByGarrilixIdAsync<Checklist>(existingAssign.ChecklistGarrilixId);

                // If the checklist is not stored locally, ChecklistId keeps its previous value,
                // while ChecklistGarrilixId already holds the new one. The docu and field lookups
                // below follow the same rule.
                if (checklist != null)
                {
                    existingAssign.ChecklistId = checklist.Id;
                }

                var docu = await _dbService.GetItemByGarrilixIdAsync<Docu>(existingAssign.DocuGarrilixId);

                if (docu != null)
                {
                    existingAssign.DocuId = docu.Id;
                }

                var field = await _dbService.GetItemByGarrilixIdAsync<ChecklistField>(existingAssign.FieldGarrilixId);

                if (field != null)
                {
                    existingAssign.FieldId = field.Id;
                }

                // All copied values and resolved local keys are saved in a single write.
                await _dbService.UpdateDbEntry(existingAssign);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }


        #endregion
        #region DocumentOrderMemberAssign

        /// <summary>
        /// The member assign is matched on the order and address Garrilix ids. Without a match,
        /// nothing is written.
        /// </summary>
        private async Task SyncUpdateDocumentOrderMemberAssign(DocumentOrderMemberAssignModel garrilixData)
        {
            try
            {
                // The match uses only the order and address Garrilix ids. ClientId and any id of
                // the assign itself play no part, so the first row with this order and address
                // pair is the one updated.
                var dma = await _dbService.AttemptAndRetry(() => database.Table<DocumentOrderMemberAssign>().Where(i => i.GarrilixOrderId == garrilixData.OrderId && i.GarrilixAddressId == garrilixData.AddressId).FirstOrDefaultAsync());

                if (dma != null)
                {
                    // MemberTypeId is copied straight from the model and is not resolved to a
                    // local key. The two preferred com object ids below are resolved to local
                    // keys.
                    dma.MemberTypeId = garrilixData.MemberTypeId;
                    dma.GarrilixPreferedEmailComObjectId = garrilixData.PreferedEmailComObjectId;
                    dma.GarrilixPreferedPhoneComObjectId = garrilixData.PreferedPhoneComObjectId;
                    dma.MemberFunction = garrilixData.MemberFunction;
                    dma.EmailList = garrilixData.EmailList;
                    dma.Member = garrilixData.Member;
                    dma.Invited = garrilixData.Invited;
                    dma.Description = garrilixData.Description;
                    dma.Info = garrilixData.Info;

                    //Get local foreign keys
                    if (dma.GarrilixPreferedPhoneComObjectId != null)
                    {
                        var phone = await _dbService.GetItemByGarrilixIdAsync<AddressComObject>(dma.GarrilixPreferedPhoneComObjectId.Value);

                        // When no local AddressComObject has this Garrilix id, the local key is
                        // not changed, even though the Garrilix id has already been replaced.
                        if (phone != null)
                        {
                            dma.PreferedPhoneComObjectId = phone.Id;
                        }
                    }

                    if (dma.GarrilixPreferedEmailComObjectId != null)
                    {
                        // The email com object is resolved the same way as the phone one, and in
                        // the same table, AddressComObject.
                        var email = await _dbService.GetItemByGarrilixIdAsync<AddressComObject>(dma.GarrilixPreferedEmailComObjectId.Value);

                        if (email != null)
                        {
                            dma.PreferedEmailComObjectId = email.Id;
                        }
                    }

                    // The write sits inside the null check. An unmatched order and address pair
                    // causes no database write at all.
                    await _dbService.UpdateDbEntry(dma);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion
        #region MemberType

        /// <summary>
        /// Updates a MemberType matched by GarrilixId. An unmatched id is skipped, and no new row
        /// is inserted.
        /// </summary>
        private async Task SyncUpdateMemberType(MemberTypeModel garrilixMemberType)
        {
            try
            {
                var memberType = await _dbService.AttemptAndRetry(() => database.Table<MemberType>().Where(i => i.GarrilixId == garrilixMemberType.Id).FirstOrDefaultAsync());

                if (memberType != null)
                {
                    memberType.Name = garrilixMemberType.Name;
                    memberType.Info = garrilixMemberType.Info;
                    memberType.Kind = garrilixMemberType.Kind;
                    memberType.Visible = garrilixMemberType.Visible;
                    memberType.Valid = garrilixMemberType.Valid;
                    // Deleted is copied like the other flags. The row stays in the table with the
                    // flag set, and nothing is removed here.
                    memberType.Deleted = garrilixMemberType.Deleted;

                    await _dbService.UpdateDbEntry(memberType);
                }
            }
            catch(Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion


        #region TextBlock

        private async Task SyncUpdateTextBlock(TextBlockModel garrilixTextBlock)
        {
            try
            {
                // An unmatched text block is skipped. GarrilixStaffId and GarrilixTextBlockGroupId
                // are copied as received, and no local key is resolved from them.
                var textBlock = await _dbService.AttemptAndRetry(() => database.Table<TextBlock>().Where(i => i.GarrilixId == garrilixTextBlock.Id).FirstOrDefaultAsync());

                if (textBlock != null)
                {
                    textBlock.Name = garrilixTextBlock.Name;
                    textBlock.Text = garrilixTextBlock.Text;
                    textBlock.Info = garrilixTextBlock.Info;
                    textBlock.GarrilixStaffId = garrilixTextBlock.StaffId;
                    textBlock.GarrilixTextBlockGroupId = garrilixTextBlock.TextBlockGroupId;
                    textBlock.Visible = garrilixTextBlock.Visible;
                    textBlock.Valid = garrilixTextBlock.Valid;
                    textBlock.Deleted = garrilixTextBlock.Deleted;

                    // The write happens only when a matching text block was found.
                    await _dbService.UpdateDbEntry(textBlock);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion
        #region TextBlockGroup

        /// <summary>
        /// Updates a TextBlockGroup matched by GarrilixId. Only the name and the three status flags
        /// are taken from the server.
        /// </summary>
        private async Task SyncUpdateTextBlockGroup(TextBlockGroupModel garrilixTextBlockGroup)
        {
            try
            {
                var textBlockGroup = await _dbService.AttemptAndRetry(() => database.Table<TextBlockGroup>().Where(i => i.GarrilixId == garrilixTextBlockGroup.Id).FirstOrDefaultAsync());

                if (textBlockGroup != null)
                {
                    textBlockGroup.Name = garrilixTextBlockGroup.Name;
                    textBlockGroup.Visible = garrilixTextBlockGroup.Visible;
                    textBlockGroup.Valid = garrilixTextBlockGroup.Valid;
                    textBlockGroup.Deleted = garrilixTextBlockGroup.Deleted;

                    // An unmatched group is skipped silently, with no write and no log entry.
                    await _dbService.UpdateDbEntry(textBlockGroup);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion
        #region DocuTypeTextBlockGroupAssign

        private async Task SyncUpdateDocuTypeTextBlockGroupAssign(DocuTypeTextBlockGroupAssignModel model)
        {
            try
            {
                // This assign is matched on DocuTypeId and TextBlockGroupId compared directly with
                // the model's ids, rather than on Garrilix-prefixed columns.
                var assign = await _dbService.AttemptAndRetry(() => database.Table<DocuTypeTextBlockGroupAssign>().Where(i => i.DocuTypeId == model.DocuTypeId && i.TextBlockGroupId == model.TextBlockGroupId && i.ClientId == model.ClientId).FirstOrDefaultAsync());

                if (assign != null)
                {
                    // The values written equal the match criteria, so only the row's write-back
                    // happens here.
                    assign.ClientId = model.ClientId;
                    assign.DocuTypeId = model.DocuTypeId;
                    assign.TextBlockGroupId = model.TextBlockGroupId;

                    await _dbService.UpdateDbEntry(assign);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup or the write are logged and not rethrown.
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion
        #region DocuFile

        private async Task SyncUpdateDocuFile(DocuFileModel garrilixDocuFile)
        {
            try
            {
                // Both lookups run before the null check, so the parent docu query runs even when
                // no matching file exists.
                var docuFile = await _dbService.AttemptAndRetry(() => database.Table<DocuFile>().Where(i => i.GarrilixId == garrilixDocuFile.Id).FirstOrDefaultAsync());
                // The parent docu is found by the GarrilixId carried in the model's DocuId. For
                // example, a model with DocuId 7 is linked to the local docu whose GarrilixId is
                // 7.
                var docuGarrilix = await _dbService.AttemptAndRetry(() => database.Table<Docu>().Where(i => i.GarrilixId == garrilixDocuFile.DocuId).FirstOrDefaultAsync());

                if (docuFile != null)
                {
                    if(docuGarrilix != null)
                    {
                        // The local DocuId is set only when the parent docu is already stored.
                        // GarrilixDocuId is always overwritten, so the link can still be resolved
                        // later from it.
                        docuFile.DocuId = docuGarrilix.Id;
                    }

                    docuFile.GarrilixDocuId = garrilixDocuFile.DocuId;
                    docuFile.Subject = garrilixDocuFile.Subject;
                    // The server file name is stored in GarrilixFileName. No local file name is
                    // set in this method.
                    docuFile.GarrilixFileName = garrilixDocuFile.Filename;
                    docuFile.FileType = garrilixDocuFile.FileType;
                    docuFile.Type = garrilixDocuFile.Type;
                    docuFile.Visible = garrilixDocuFile.Visible;
                    docuFile.Valid = garrilixDocuFile.Valid;
                    docuFile.Deleted = garrilixDocuFile.Deleted;
                    // Creation and modification stamps are taken from the server values, so the
                    // local row carries the server's audit data.
                    docuFile.Created = garrilixDocuFile.Created;
                    docuFile.CreatedUserId = garrilixDocuFile.CreatedUserId;
                    docuFile.ModTime = garrilixDocuFile.ModTime;
                    docuFile.ModUserId = garrilixDocuFile.ModUserId;

                    await _dbService.UpdateDbEntry(docuFile);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion
        #region DocuAttribute

        /// <summary>
        /// Updates a DocuAttribute matched by GarrilixId. The local variable is named docuType, but
        /// it holds a DocuAttribute row.
        /// </summary>
        private async Task SyncUpdateDocuAttribute(DocuAttributeModel garrilixDocuAttribute)
        {
                try
                {
                    var docuType = await _dbService.AttemptAndRetry(() => database.Table<DocuAttribute>().Where(i => i.GarrilixId == garrilixDocuAttribute.Id).FirstOrDefaultAsync());

                    if (docuType != null)
                    {
                        docuType.Name = garrilixDocuAttribute.Name;
                        docuType.Description = garrilixDocuAttribute.Description;
                        // The model's Type is stored in the GarrilixType column.
                        docuType.GarrilixType = garrilixDocuAttribute.Type;
                        docuType.Valid = garrilixDocuAttribute.Valid;
                        docuType.Visible = garrilixDocuAttribute.Visible;
                        docuType.Deleted = garrilixDocuAttribute.Deleted;

                        // An unmatched attribute is skipped, and exceptions are logged by the
                        // catch below.
                        await _dbService.UpdateDbEntry(docuType);
                    }
                }
                catch (Exception ex)
                {
                    await _logService.WriteLogAsync(ex);
                }
            }
        #endregion
    }

}
