/*
 * Copies updated values from server models onto rows already stored in the local database, with
 * one private method for each kind of entity. Each method finds the local row by the server id
 * held in its Garrilix* column, or by a pair of server ids for assignment rows. When no row
 * matches, the method writes nothing, so these methods only update and never insert. Matched rows
 * have their fields overwritten from the model and are saved through _dbService.UpdateDbEntry.
 * Documents get extra steps: their activity and mail states may be expired, and server foreign
 * keys are translated into local keys where a local row exists. Every method catches any exception
 * and passes it to _logService, so one failing item does not stop the caller.
 */
using NortaTro.Data;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.Dialog;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        #region Private Sync Data Methods
        /// <summary>
        /// Refreshes the local document type whose GarrilixId equals the model's Id. Every
        /// descriptive and flag field is overwritten from the model, Deleted included, so a deleted
        /// type stays as a flagged row rather than being removed.
        /// </summary>
        private async Task SyncUpdateDocuType(DocuTypeModel garrilixDocuType)
        {
            try
            {
                // The query is passed as a lambda instead of being awaited directly, so
                // AttemptAndRetry decides when it runs. FirstOrDefaultAsync yields null when no
                // local row carries this server id, and the method then ends without writing
                // anything.
                var docuType = await _dbService.AttemptAndRetry(() => database.Table<DocuType>().Where(i => i.GarrilixId == garrilixDocuType.Id).FirstOrDefaultAsync());
                if (docuType != null)
                {
                    docuType.Name = garrilixDocuType.Name;
                    docuType.Description = garrilixDocuType.Description;
                    docuType.Info = garrilixDocuType.Info;
                    docuType.GarrilixType = garrilixDocuType.Type;
                    docuType.Sort = garrilixDocuType.Sort;
                    docuType.MainDocu = garrilixDocuType.MainDocu;
                    docuType.SubDocu = garrilixDocuType.SubDocu;
                    // The header and footer text block ids are copied exactly as the server sends
                    // them. Nothing here checks that matching text blocks exist locally.
                    docuType.HeaderTextBlockId = garrilixDocuType.HeaderTextBlockId;
                    docuType.FooterTextBlockId = garrilixDocuType.FooterTextBlockId;
                    docuType.HideTextInput = garrilixDocuType.HideTextInput;
                    docuType.Valid = garrilixDocuType.Valid;
                    docuType.Visible = garrilixDocuType.Visible;
                    docuType.Deleted = garrilixDocuType.Deleted;

                    // Nothing is saved until this call. If the lookup or any assignment above
                    // throws, control jumps to the catch first and the stored row stays as it was.
                    await _dbService.UpdateDbEntry(docuType);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the returned task completes normally.
                // A caller that syncs a batch therefore moves on to the next item and cannot tell
                // that this one failed.
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Uses the same lookup, copy and save steps as document types, here for document states
        /// matched by GarrilixId.
        /// </summary>
        private async Task SyncUpdateDocuState(DocuStateModel garrilixDocuState)
        {
            try
            {
                var docuState = await _dbService.AttemptAndRetry(() => database.Table<DocuState>().Where(i => i.GarrilixId == garrilixDocuState.Id).FirstOrDefaultAsync());
                if (docuState != null)
                {
                    docuState.Name = garrilixDocuState.Name;
                    docuState.Kind = garrilixDocuState.Kind;
                    // The server's IconId is kept as a server id in GarrilixIconId. No local icon
                    // id is looked up.
                    docuState.GarrilixIconId = garrilixDocuState.IconId;
                    docuState.Valid = garrilixDocuState.Valid;
                    docuState.Visible = garrilixDocuState.Visible;
                    docuState.Deleted = garrilixDocuState.Deleted;

                    await _dbService.UpdateDbEntry(docuState);
                }
            }
            catch (Exception ex)
            {
                // As above, a failure is only logged and the caller carries on.
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Refreshes one local document from its server model, and the order of the steps matters.
        /// The status check reads the stored row first. Plain fields are then copied. Each server
        /// foreign key is then copied and, where a matching local row exists, translated into a
        /// local key. The row is saved last.
        /// </summary>
        private async Task SyncUpdateDocu(DocuModel garrilixDocu)
        {
            try
            {
                var docu = await _dbService.AttemptAndRetry(() => database.Table<Docu>().Where(i => i.GarrilixId == garrilixDocu.Id).FirstOrDefaultAsync());
                if (docu != null)
                {
                    // The check runs before any field is overwritten, so it compares the row as it
                    // is stored now against the incoming model. If it ran below the assignments,
                    // it would see values that had already been copied.
                    var checkDocuChange = LocalActivityStateHelper<Docu>.CheckForRequiredStatusChange(docu, garrilixDocu);
                    if (checkDocuChange)
                    {
                        // Only UpToDate is downgraded. A state of UpToDate becomes Expired, and
                        // any other state is left as it is.
                        if (docu.ActivityState == LocalActivityState.UpToDate)
                        {
                            docu.ActivityState = LocalActivityState.Expired;
                        }

                        // The mail state follows the same rule on its own, so one of the two
                        // states can change while the other stays the same.
                        if (docu.MailState == LocalActivityState.UpToDate)
                        {
                            docu.MailState = LocalActivityState.Expired;
                        }

                        // At this point ParentId still holds the stored local value, because the
                        // parent link is reassigned only further down. This call therefore
                        // receives the parent recorded before this update, not the one the server
                        // now reports.
                        await LocalActivityStateHelper<Docu>.ResetActivityAndMailStateFromParentDocus(docu.ParentId);
                    }

                    docu.Number = garrilixDocu.Number;
                    docu.DocuNumber = garrilixDocu.DocuNumber;
                    docu.Subject = garrilixDocu.Subject;
                    // An empty or null header from the server is stored as "<p></p>" rather than
                    // empty. The incoming model is changed in place as well, so any later code
                    // that reads garrilixDocu sees the placeholder too.
                    if (String.IsNullOrEmpty(garrilixDocu.HeaderText))
                    {
                        garrilixDocu.HeaderText = "<p></p>";
                    }
                    docu.HeaderText = garrilixDocu.HeaderText;
                    if (String.IsNullOrEmpty(garrilixDocu.Text))
                    {
                        garrilixDocu.Text = "<p></p>";
                    }
                    docu.Text = garrilixDocu.Text;
                    if (String.IsNullOrEmpty(garrilixDocu.FooterText))
                    {
                        garrilixDocu.FooterText = "<p></p>";
                    }
                    docu.FooterText = garrilixDocu.FooterText;
                    docu.Info = garrilixDocu.Info;
                    docu.Location = garrilixDocu.Location;

                    //update docu state
                    docu.GarrilixDocuStateId = garrilixDocu.DocuStateId;
                    // The server id is always copied, but the local DocuStateId changes only when
                    // a matching local state exists. If no match is found, the local id keeps its
                    // previous value, which can then disagree with GarrilixDocuStateId.
                    if (docu.GarrilixDocuStateId.HasValue)
                    {
                        // The server state id is mapped to a local DocuState row, and that row's
                        // local Id is what DocuStateId stores.
                        var docuState = await _dbService.GetItemByGarrilixIdAsync<DocuState>(docu.GarrilixDocuStateId.Value);
                        if (docuState != null)
                        {
                            docu.DocuStateId = docuState.Id;
                        }
                    }

                    docu.Prio = garrilixDocu.Prio;
                    // DocuDate and DocuTime are copied as two separate values. Neither is derived
                    // from the other.
                    docu.DocuDate = garrilixDocu.DocuDate;
                    docu.DocuTime = garrilixDocu.DocuTime;

                    //update docu type
                    docu.GarrilixDocuTypeId = garrilixDocu.DocuTypeId;
                    // Unlike the state, staff and parent ids, the type id is passed on without a
                    // HasValue check, and the same holds for the order and creator ids below. If
                    // no local type matches, DocuTypeId keeps its previous value while
                    // GarrilixDocuTypeId already holds the new server id.
                    var docuType = await _dbService.GetItemByGarrilixIdAsync<DocuType>(docu.GarrilixDocuTypeId);
                    if (docuType != null)
                    {
                        docu.DocuTypeId = docuType.Id;
                    }

                    //update order
                    docu.GarrilixOrderId = garrilixDocu.OrderId;
                    // If no local order matches, OrderId keeps its old value while GarrilixOrderId
                    // takes the server value.
                    var order = await _dbService.GetItemByGarrilixIdAsync<Order>(docu.GarrilixOrderId);
                    if (order != null)
                    {
                        docu.OrderId = order.Id;
                    }

                    // update responsible staff
                    docu.GarrilixStaffId = garrilixDocu.StaffId;
                    // A document without responsible staff keeps whatever local StaffId it already
                    // had. Only GarrilixStaffId is set, to null in that case.
                    if (docu.GarrilixStaffId.HasValue)
                    {
                        // The responsible staff member is looked up in the Staff table by server
                        // id, and only a match changes the local StaffId.
                        var staff = await _dbService.GetItemByGarrilixIdAsync<Staff>(docu.GarrilixStaffId.Value);
                        if (staff != null)
                        {
                            docu.StaffId = staff.Id;
                        }
                    }

                    //update create user staff
                    docu.GarrilixCreateUserId = garrilixDocu.CreateUserId;
                    // The creator is looked up in the same Staff table as the responsible staff.
                    // When no local staff row matches, CreateUserId keeps its old value.
                    var createUserstaff = await _dbService.GetItemByGarrilixIdAsync<Staff>(docu.GarrilixCreateUserId);
                    if (createUserstaff != null)
                    {
                        docu.CreateUserId = createUserstaff.Id;
                    }

                    //update parent
                    docu.GarrilixParentId = garrilixDocu.ParentId;
                    // A server document with no parent leaves the local ParentId untouched. Only
                    // GarrilixParentId becomes null.
                    if (docu.GarrilixParentId.HasValue)
                    {
                        // The parent is looked up in the same Docu table. If the parent is not yet
                        // stored locally, ParentId stays unchanged. Whether the link is set in
                        // this pass therefore depends on the order in which documents are synced.
                        var parentDocu = await _dbService.GetItemByGarrilixIdAsync<Docu>(docu.GarrilixParentId.Value);
                        if (parentDocu != null)
                        {
                            docu.ParentId = parentDocu.Id;
                        }
                    }

                    docu.NewPage = garrilixDocu.NewPage;

                    docu.Valid = garrilixDocu.Valid;
                    docu.Visible = garrilixDocu.Visible;
                    docu.Deleted = garrilixDocu.Deleted;
                    // Created and ModTime are taken from the server, so the local timestamps
                    // describe the server record rather than the moment this update ran.
                    docu.Created = garrilixDocu.Created;
                    docu.ModTime = garrilixDocu.ModTime;

                    // This single update writes the copied fields, the states that may have been
                    // expired and the resolved local keys. An exception before this line leaves
                    // the stored row unchanged, although the parent reset above may already have
                    // run.
                    await _dbService.UpdateDbEntry(docu);
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the document update is only logged, so some documents in a
                // batch can stay at their old values without the caller noticing.
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Assignment rows have no server id of their own, so the row is found by the pair of
        /// server document id and server attribute id.
        /// </summary>
        private async Task SyncUpdateDocuAttributeAssign(DocuAttributeAssignModel garrilixDocuAttributeAssign)
        {
            try
            {
                var docuAttributeAssign = await _dbService.AttemptAndRetry(() => database.Table<DocuAttributeAssign>().Where(i => i.GarrilixDocuId == garrilixDocuAttributeAssign.DocuId && i.GarrilixDocuAttributeId == garrilixDocuAttributeAssign.DocuAttributeId).FirstOrDefaultAsync());

                if (docuAttributeAssign != null)
                {
                    await _dbService.UpdateDbEntry(docuAttributeAssign);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Address assignments are matched on the pair of server document id and server address id.
        /// If that pair occurs more than once locally, FirstOrDefaultAsync takes whichever row the
        /// query returns first, and only that row is updated.
        /// </summary>
        private async Task SyncUpdateDocuAddressAssign(DocuAddressAssignModel garrilixDocuAddressAssign)
        {
            try
            {
                var docuAddressAssign = await _dbService.AttemptAndRetry(() => database.Table<DocuAddressAssign>().Where(i => i.GarrilixDocuId == garrilixDocuAddressAssign.DocuId && i.GarrilixAddressId == garrilixDocuAddressAssign.AddressId).FirstOrDefaultAsync());
                if (docuAddressAssign != null)
                {
                    docuAddressAssign.MemberFunction = garrilixDocuAddressAssign.MemberFunction;
                    docuAddressAssign.EmailList = garrilixDocuAddressAssign.EmailList;
                    docuAddressAssign.Member = garrilixDocuAddressAssign.Member;
                    docuAddressAssign.Invited = garrilixDocuAddressAssign.Invited;
                    docuAddressAssign.Description = garrilixDocuAddressAssign.Description;
                    docuAddressAssign.Info = garrilixDocuAddressAssign.Info;
                    // GarrilixAddressId is written back with the same value the row was just
                    // matched on, so its value does not change here.
                    docuAddressAssign.GarrilixAddressId = garrilixDocuAddressAssign.AddressId;
                    // MemberTypeId is copied straight from the model, with none of the local-id
                    // lookups used for documents.
                    docuAddressAssign.MemberTypeId = garrilixDocuAddressAssign.MemberTypeId;

                    await _dbService.UpdateDbEntry(docuAddressAssign);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Clients are matched on GarrilixId. Name, Description, Info and ForeignId are
        /// overwritten, and no other column is touched.
        /// </summary>
        private async Task SyncUpdateClient(ClientModel garrilixClient)
        {
            try
            {
                var client = await _dbService.AttemptAndRetry(() => database.Table<Client>().Where(i => i.GarrilixId == garrilixClient.Id).FirstOrDefaultAsync());
                if (client != null)
                {
                    client.Name = garrilixClient.Name;
                    client.Description = garrilixClient.Description;
                    client.Info = garrilixClient.Info;
                    client.ForeignId = garrilixClient.ForeignId;

                    await _dbService.UpdateDbEntry(client);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Mobile system settings are matched on GarrilixId and take over their naming, type and
        /// sort fields from the model. A setting that is missing locally is skipped.
        /// </summary>
        private async Task SyncUpdateSysMobileSettings(SysMobileSettingModel garrilixSysMobileSettings)
        {
            try
            {
                var sysMobileSetting = await _dbService.AttemptAndRetry(() => database.Table<SysMobileSetting>().Where(i => i.GarrilixId == garrilixSysMobileSettings.Id).FirstOrDefaultAsync());
                if (sysMobileSetting != null)
                {
                    sysMobileSetting.Name = garrilixSysMobileSettings.Name;
                    sysMobileSetting.Alias = garrilixSysMobileSettings.Alias;
                    sysMobileSetting.Description = garrilixSysMobileSettings.Description;
                    sysMobileSetting.Type = garrilixSysMobileSettings.Type;
                    sysMobileSetting.TypeIntern = garrilixSysMobileSettings.TypeIntern;
                    sysMobileSetting.TypeSub = garrilixSysMobileSettings.TypeSub;
                    sysMobileSetting.Sort = garrilixSysMobileSettings.Sort;

                    await _dbService.UpdateDbEntry(sysMobileSetting);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Setting profiles are matched on GarrilixId. ClientId is copied straight from the model,
        /// with no lookup of a local client id.
        /// </summary>
        private async Task SyncUpdateMobileSettingProfiles(MobileSettingProfileModel garrilixMobileSettingProfile)
        {
            try
            {
                var mobileSettingProfile = await _dbService.AttemptAndRetry(() => database.Table<MobileSettingProfile>().Where(i => i.GarrilixId == garrilixMobileSettingProfile.Id).FirstOrDefaultAsync());
                if (mobileSettingProfile != null)
                {
                    mobileSettingProfile.Name = garrilixMobileSettingProfile.Name;
                    mobileSettingProfile.Description = garrilixMobileSettingProfile.Description;
                    mobileSettingProfile.Info = garrilixMobileSettingProfile.Info;
                    mobileSettingProfile.ClientId = garrilixMobileSettingProfile.ClientId;
                    mobileSettingProfile.Valid = garrilixMobileSettingProfile.Valid;
                    mobileSettingProfile.Visible = garrilixMobileSettingProfile.Visible;

                    await _dbService.UpdateDbEntry(mobileSettingProfile);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Profile settings are matched on GarrilixId. MobileSettingProfileId and SysSettingId are
        /// taken from the model as they are, so they hold the model's ids and are not translated
        /// through GetItemByGarrilixIdAsync.
        /// </summary>
        private async Task SyncUpdateMobileSettingProfileSettings(MobileSettingProfileSettingModel garrilixMobileSettingProfileSetting)
        {
            try
            {
                var mobileSettingProfileSetting = await _dbService.AttemptAndRetry(() => database.Table<MobileSettingProfileSetting>().Where(i => i.GarrilixId == garrilixMobileSettingProfileSetting.Id).FirstOrDefaultAsync());
                if (mobileSettingProfileSetting != null)
                {
                    mobileSettingProfileSetting.MobileSettingProfileId = garrilixMobileSettingProfileSetting.MobileSettingProfileId;
                    mobileSettingProfileSetting.SysSettingId = garrilixMobileSettingProfileSetting.SysSettingId;
                    mobileSettingProfileSetting.Value = garrilixMobileSettingProfileSetting.Value;

                    await _dbService.UpdateDbEntry(mobileSettingProfileSetting);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Countries are matched on GarrilixId, and every descriptive field, including both codes
        /// and the Eu flag, is overwritten from the model.
        /// </summary>
        private async Task SyncUpdateCountry(CountryModel garrilixCountry)
        {
            try
            {
                var country = await _dbService.AttemptAndRetry(() => database.Table<Country>().Where(i => i.GarrilixId == garrilixCountry.Id).FirstOrDefaultAsync());
                if (country != null)
                {
                    country.Name = garrilixCountry.Name;
                    country.ClientId = garrilixCountry.ClientId;
                    country.Description = garrilixCountry.Description;
                    country.Code = garrilixCountry.Code;
                    country.IsoCode = garrilixCountry.IsoCode;
                    country.Eu = garrilixCountry.Eu;

                    await _dbService.UpdateDbEntry(country);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// The parent is kept only as the server id in GarrilixParentId. No local parent id is
        /// resolved here.
        /// </summary>
        private async Task SyncUpdateArticleGroup(ArticleGroupModel garrilixArticleGroup)
        {
            try
            {
                var articleGroup = await _dbService.AttemptAndRetry(() => database.Table<ArticleGroup>().Where(i => i.GarrilixId == garrilixArticleGroup.Id).FirstOrDefaultAsync());
                if (articleGroup != null)
                {
                    articleGroup.ClientId = garrilixArticleGroup.ClientId;
                    articleGroup.Name = garrilixArticleGroup.Name;
                    articleGroup.Description = garrilixArticleGroup.Description;
                    articleGroup.Number = garrilixArticleGroup.Number;
                    articleGroup.GarrilixParentId = garrilixArticleGroup.ParentId;
                    articleGroup.ForeignId = garrilixArticleGroup.ForeignId;
                    // Sort, Visible and Valid are overwritten, so after this call the group's
                    // ordering and visibility follow the server values.
                    articleGroup.Sort = garrilixArticleGroup.Sort;
                    articleGroup.Visible = garrilixArticleGroup.Visible;
                    articleGroup.Valid = garrilixArticleGroup.Valid;

                    await _dbService.UpdateDbEntry(articleGroup);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// The row is matched on the pair of article id and group id from the model. The values
        /// written back come from the model's GarrilixArticleId and GarrilixGroupId properties.
        /// </summary>
        private async Task SyncUpdateArticleGroupAssign(ArticleGroupAssignModel garrilixArticleGroupAssign)
        {
            try
            {
                var articleGroupAssign = await _dbService.AttemptAndRetry(() => database.Table<ArticleGroupAssign>().Where(i => i.GarrilixArticleId == garrilixArticleGroupAssign.ArticleId && i.GarrilixGroupId == garrilixArticleGroupAssign.GroupId).FirstOrDefaultAsync());
                if (articleGroupAssign != null)
                {
                    articleGroupAssign.GarrilixArticleId = garrilixArticleGroupAssign.ArticleId;
                    articleGroupAssign.GarrilixGroupId = garrilixArticleGroupAssign.GroupId;
                    // Only ForeignId can really differ after this step, because both id columns
                    // receive the values the query matched on.
                    articleGroupAssign.ForeignId = garrilixArticleGroupAssign.ForeignId;

                    await _dbService.UpdateDbEntry(articleGroupAssign);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Articles are matched on GarrilixId. Prices, codes and flags are overwritten as given,
        /// and the group link is kept only as a server id in GarrilixArticleGroupId, with no local
        /// group id looked up.
        /// </summary>
        private async Task SyncUpdateArticle(ArticleModel garrilixArticle)
        {
            try
            {
                var article = await _dbService.AttemptAndRetry(() => database.Table<Article>().Where(i => i.GarrilixId == garrilixArticle.Id).FirstOrDefaultAsync());
                if (article != null)
                {
                    article.ClientId = garrilixArticle.ClientId;
                    article.Number = garrilixArticle.Number;
                    article.Description = garrilixArticle.Description;
                    article.Description2 = garrilixArticle.Description2;
                    article.Description3 = garrilixArticle.Description3;
                    article.Info = garrilixArticle.Info;
                    // Price1, PriceFactor and PurchasePrice are copied independently. No price is
                    // calculated from another one here.
                    article.Price1 = garrilixArticle.Price1;
                    article.PriceFactor = garrilixArticle.PriceFactor;
                    article.PurchasePrice = garrilixArticle.PurchasePrice;
                    article.GarrilixArticleGroupId = garrilixArticle.ArticleGroupId;
                    article.ForeignId = garrilixArticle.ForeignId;
                    article.TypeId = garrilixArticle.TypeId;
                    article.EAN = garrilixArticle.EAN;
                    article.Barcode = garrilixArticle.Barcode;
                    article.SingleUsedMode = garrilixArticle.SingleUsedMode;
                    article.WithCharge = garrilixArticle.WithCharge;
                    article.Unit = garrilixArticle.Unit;
                    article.Visible = garrilixArticle.Visible;
                    article.Valid = garrilixArticle.Valid;
                    article.Deleted = garrilixArticle.Deleted;

                    await _dbService.UpdateDbEntry(article);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// The team's order link is kept as a server id in OrderGarrilixId.
        /// </summary>
        private async Task SyncUpdateTeam(TeamModel garrilixTeam)
        {
            try
            {
                var team = await _dbService.AttemptAndRetry(() => database.Table<Team>().Where(i => i.GarrilixId == garrilixTeam.Id).FirstOrDefaultAsync());
                if (team != null)
                {
                    team.Name = garrilixTeam.Name;
                    team.Description = garrilixTeam.Description;
                    team.Info = garrilixTeam.Info;
                    team.Valid = garrilixTeam.Valid;
                    team.Visible = garrilixTeam.Visible;
                    // A missing team leader is stored as 0 instead of null. For example, a
                    // TeamleaderStaffId of null gives 0, and a TeamleaderStaffId of 17 gives 17.
                    team.GarrilixTeamLeaderStaffId = garrilixTeam.TeamleaderStaffId.HasValue ? garrilixTeam.TeamleaderStaffId.Value : 0;
                    team.OrderGarrilixId = garrilixTeam.OrderId;
                    team.ForeignId = garrilixTeam.ForeignId;
                    team.Deleted = garrilixTeam.Deleted;

                    await _dbService.UpdateDbEntry(team);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Team membership rows are found by the pair of server team id and server staff id, and
        /// the two id columns are then written back with those same values.
        /// </summary>
        private async Task SyncUpdateTeamAssign(TeamAssignModel garrilixTeamAssign)
        {
            try
            {
                var teamAssign = await _dbService.AttemptAndRetry(() => database.Table<TeamAssign>().Where(i => i.GarrilixTeamId == garrilixTeamAssign.TeamId && i.GarrilixStaffId == garrilixTeamAssign.StaffId).FirstOrDefaultAsync());
                if (teamAssign != null)
                {
                    // ClientId is copied from the model without any translation to a local id.
                    teamAssign.ClientId = garrilixTeamAssign.ClientId;
                    teamAssign.GarrilixTeamId = garrilixTeamAssign.TeamId;
                    teamAssign.GarrilixStaffId = garrilixTeamAssign.StaffId;
                    // The staff member's local id is looked up from the server staff id. When no
                    // local Staff row matches, StaffId keeps its previous value.
                    var staff = await _dbService.GetItemByGarrilixIdAsync<Staff>(garrilixTeamAssign.StaffId);
                    if (staff != null)
                    {
                        teamAssign.StaffId = staff.Id;
                    }

                    await _dbService.UpdateDbEntry(teamAssign);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// AppointmentImportant rows are matched on GarrilixId, and every listed field, Color and
        /// Icon included, is taken over exactly as sent.
        /// </summary>
        private async Task SyncUpdateAppointmentImportant(AppointmentImportantModel garrilixAppointmentImportant)
        {
            try
            {
                var appointmentImportant = await _dbService.AttemptAndRetry(() => database.Table<AppointmentImportant>().Where(i => i.GarrilixId == garrilixAppointmentImportant.Id).FirstOrDefaultAsync());
                if (appointmentImportant != null)
                {
                    appointmentImportant.ClientId = garrilixAppointmentImportant.ClientId;
                    appointmentImportant.Name = garrilixAppointmentImportant.Name;
                    appointmentImportant.Description = garrilixAppointmentImportant.Description;
                    appointmentImportant.ForeignId = garrilixAppointmentImportant.ForeignId;
                    appointmentImportant.Valid = garrilixAppointmentImportant.Valid;
                    appointmentImportant.Deleted = garrilixAppointmentImportant.Deleted;
                    appointmentImportant.Visible = garrilixAppointmentImportant.Visible;
                    appointmentImportant.Color = garrilixAppointmentImportant.Color;
                    appointmentImportant.Icon = garrilixAppointmentImportant.Icon;

                    await _dbService.UpdateDbEntry(appointmentImportant);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Appointment resources are matched on GarrilixId. Only Name, Description, ForeignId,
        /// Valid, Color, Icon and Sort are copied, and every other column keeps its local value.
        /// </summary>
        private async Task SyncUpdateAppointmentResource(AppointmentResourceModel garrilixAppointmentResource)
        {
            try
            {
                var appointmentResource = await _dbService.AttemptAndRetry(() => database.Table<AppointmentResource>().Where(i => i.GarrilixId == garrilixAppointmentResource.Id).FirstOrDefaultAsync());
                if (appointmentResource != null)
                {
                    appointmentResource.Name = garrilixAppointmentResource.Name;
                    appointmentResource.Description = garrilixAppointmentResource.Description;
                    appointmentResource.ForeignId = garrilixAppointmentResource.ForeignId;
                    appointmentResource.Valid = garrilixAppointmentResource.Valid;
                    appointmentResource.Color = garrilixAppointmentResource.Color;
                    appointmentResource.Icon = garrilixAppointmentResource.Icon;
                    appointmentResource.Sort = garrilixAppointmentResource.Sort;

                    await _dbService.UpdateDbEntry(appointmentResource);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Appointment states are matched on GarrilixId. StateType is copied as given, so code that
        /// branches on it sees the server's value after this call.
        /// </summary>
        private async Task SyncUpdateAppointmentState(AppointmentStateModel garrilixAppointmentState)
        {
            try
            {
                var appointmentState = await _dbService.AttemptAndRetry(() => database.Table<AppointmentState>().Where(i => i.GarrilixId == garrilixAppointmentState.Id).FirstOrDefaultAsync());
                if (appointmentState != null)
                {
                    appointmentState.Name = garrilixAppointmentState.Name;
                    appointmentState.Description = garrilixAppointmentState.Description;
                    appointmentState.StateType = garrilixAppointmentState.StateType;
                    appointmentState.ForeignId = garrilixAppointmentState.ForeignId;
                    appointmentState.Visible = garrilixAppointmentState.Visible;
                    appointmentState.Valid = garrilixAppointmentState.Valid;
                    appointmentState.Deleted = garrilixAppointmentState.Deleted;
                    appointmentState.Color = garrilixAppointmentState.Color;

                    await _dbService.UpdateDbEntry(appointmentState);
                }
            }
            catch (Exception ex)
            {
                // As in every method here, the exception ends this update quietly and the caller
                // continues.
                await _logService.WriteLogAsync(ex);
            }
        }
        #endregion
    }
}
