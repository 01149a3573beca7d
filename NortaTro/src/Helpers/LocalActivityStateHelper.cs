/*
 * Decides whether edits to a Docu, ProofOfPerformance or DeliveryNote need a status change, and
 * marks local activity and mail states as Expired. The CheckForRequiredStatusChange overloads
 * compare a stored entity with its edited model in stages: scalar fields first, then the id sets
 * of attributes, addresses or positions, then per-item fields. Each stage runs only if the
 * previous one found no difference. The expiry methods take an entity directly, load one by local
 * id according to the type argument, or walk up a Docu's parent chain. They turn each state that
 * is UpToDate into Expired through the activity and email data services.
 */
using NortaTro.Data;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Helpers
{
    public static class LocalActivityStateHelper<T> where T : IEntityForActivity
    {
        /// <summary>
        /// Resolved from ViewModelLocator during static initialization. Because the class is
        /// generic, each closed type such as LocalActivityStateHelper&lt;Docu&gt; holds and
        /// resolves its own copies of these fields.
        /// </summary>
        private static DocuDataService docuDataService = ViewModelLocator.Resolve<DocuDataService>();
        private static ProofOfPerformanceDataService popDataService = ViewModelLocator.Resolve<ProofOfPerformanceDataService>();
        private static DeliveryNoteDataService delNoteDataService = ViewModelLocator.Resolve<DeliveryNoteDataService>();
        private static ActivityDataService activityDataService = ViewModelLocator.Resolve<ActivityDataService>();
        private static EmailDataService emailDataService = ViewModelLocator.Resolve<EmailDataService>();

        /// <summary>
        /// Loads the entity of type T by its local id and passes it to the entity overload of the
        /// matching closed type. A T other than Docu, ProofOfPerformance or DeliveryNote, or an id
        /// that loads null, does nothing.
        /// </summary>
        public static async Task SetActivityAndMailStateExpiredIfUpToDate(int localId)
        {
            // Get Entity by EntityType and refresh ActivityState and MailState
            if (typeof(T) == typeof(Docu))
            {
                Docu docu = await docuDataService.GetDocuById(localId);
                // The call goes through LocalActivityStateHelper<Docu> because docu is statically
                // a Docu, not a T, so the T overload of this closed type cannot take it.
                if(docu != null) await LocalActivityStateHelper<Docu>.SetActivityAndMailStateExpiredIfUpToDate(docu);
            }
            else if (typeof(T) == typeof(ProofOfPerformance))
            {
                ProofOfPerformance pop = await popDataService.GetProofOfPerformanceByIdAsync(localId);
                if (pop != null) await LocalActivityStateHelper<ProofOfPerformance>.SetActivityAndMailStateExpiredIfUpToDate(pop);
            }
            else if (typeof(T) == typeof(DeliveryNote))
            {
                DeliveryNote delNote = await delNoteDataService.GetDeliveryNoteById(localId);
                if (delNote != null) await LocalActivityStateHelper<DeliveryNote>.SetActivityAndMailStateExpiredIfUpToDate(delNote);
            }
        }

        /// <summary>
        /// Activity state and mail state are checked independently, and only a state that is
        /// exactly UpToDate becomes Expired; any other value stays unchanged. For example,
        /// ActivityState UpToDate with MailState Expired results in one call, to the activity
        /// service only.
        /// </summary>
        public static async Task SetActivityAndMailStateExpiredIfUpToDate(T entity)
        {
            if (entity.ActivityState == LocalActivityState.UpToDate)
            {
                await UpdateActivityState(entity, LocalActivityState.Expired);
            }

            if (entity.MailState == LocalActivityState.UpToDate)
            {
                await UpdateMailActivityState(entity, LocalActivityState.Expired);
            }
        }

        /// <summary>
        /// Forwards to ActivityDataService.SetActivityState. UpdateMailActivityState below does the
        /// same for the mail state through EmailDataService.
        /// </summary>
        public static async Task UpdateActivityState(T entity, LocalActivityState newState)
        {
            await activityDataService.SetActivityState(entity, newState);
        }

        public static async Task UpdateMailActivityState(T entity, LocalActivityState newState)
        {
            await emailDataService.SetMailState(entity, newState);
        }

        /// <summary>
        /// Returns true when the edited Docu differs from the stored one in a way that needs a
        /// status change. Attribute ids are compared only when both attribute lists are given.
        /// Addresses are compared only when both address lists are also given and the attributes
        /// matched, so leaving out lists limits the check to the scalar fields.
        /// </summary>
        public static bool CheckForRequiredStatusChange(Data.Entities.Docu origin, DocuModel newModel,
            List<int> origAttributeGarrilixIds = null, List<int> newAttributeGarrilixIds = null,
            List<DocuAddressAssignModel> origAddressAssigns = null, List<DocuAddressAssignModel> newAddressAssigns = null)
        {
            // Header, body and footer texts count only when both sides are non-null, and they are
            // compared after StringHelper.StripHTML. A text going from null to a value is
            // therefore not a change here. All other fields use plain inequality, which is ordinal
            // for strings.
            bool statusChange = origin.Number != newModel.Number
                || origin.DocuNumber != newModel.DocuNumber
                || origin.Subject != newModel.Subject
                || (origin.HeaderText != null && newModel.HeaderText != null && StringHelper.StripHTML(origin.HeaderText) != StringHelper.StripHTML(newModel.HeaderText))
                || (origin.Text != null && newModel.Text != null && StringHelper.StripHTML(origin.Text) != StringHelper.StripHTML(newModel.Text))
                || (origin.FooterText != null && newModel.FooterText != null && StringHelper.StripHTML(origin.FooterText) != StringHelper.StripHTML(newModel.FooterText))
                || origin.Info != newModel.Info
                || origin.Location != newModel.Location
                || origin.GarrilixDocuStateId != newModel.GarrilixDocuStateId
                || origin.DocuDate != newModel.DocuDate
                || origin.DocuTime != newModel.DocuTime
                || origin.GarrilixOrderId != newModel.GarrilixOrderId
                || origin.GarrilixStaffId != newModel.GarrilixStaffId
                || origin.GarrilixParentId != newModel.GarrilixParentId
                || origin.NewPage != newModel.NewPage
                || origin.Visible != newModel.Visible
                || origin.Valid != newModel.Valid;

            bool attributeRequiredStatusChange = false;
            bool addressRequiredStatusChange = false;
            // Skipped once a scalar change is found, since the result is already true.
            if (!statusChange && origAttributeGarrilixIds != null && newAttributeGarrilixIds != null)
            {
                attributeRequiredStatusChange = ListsHaveDifferentItems(origAttributeGarrilixIds, newAttributeGarrilixIds);
                if (!attributeRequiredStatusChange && origAddressAssigns != null && newAddressAssigns != null)
                {
                    // Addresses are matched by GarrilixAddressId only. Adding or removing an
                    // address counts as a change even if all other fields stay the same.
                    addressRequiredStatusChange = ListsHaveDifferentItems(origAddressAssigns.Select(i => i.GarrilixAddressId), newAddressAssigns.Select(i => i.GarrilixAddressId));

                    if (!addressRequiredStatusChange)
                    {
                        foreach (var origAddress in origAddressAssigns)
                        {
                            // A match always exists here because the id sets compared equal just
                            // above. With duplicate ids, the first match is used.
                            var newAddress = newAddressAssigns.Where(i => i.GarrilixAddressId == origAddress.GarrilixAddressId).First();

                            addressRequiredStatusChange = origAddress.MemberTypeId != newAddress.MemberTypeId
                                || origAddress.MemberFunction != newAddress.MemberFunction
                                || origAddress.EmailList != newAddress.EmailList
                                || origAddress.Member != newAddress.Member
                                || origAddress.Invited != newAddress.Invited
                                || origAddress.Description != newAddress.Description
                                || origAddress.Info != newAddress.Info;

                            // Stops at the first differing address, so the flag keeps its true
                            // value.
                            if (addressRequiredStatusChange) break;
                        }
                    }
                }
            }

            return statusChange || attributeRequiredStatusChange || addressRequiredStatusChange;
        }

        /// <summary>
        /// Runs the same staged check for proof of performance positions, matched by Id. Unlike the
        /// other overloads, the position lists are not optional, and they are read without a null
        /// check whenever the scalar fields match, so both must be passed.
        /// </summary>
        public static bool CheckForRequiredStatusChange(Data.Entities.ProofOfPerformance origin, ProofOfPerformanceModel newModel,
            List<Data.Entities.ProofOfPerformancePos> origPositions, List<ProofOfPerformancePositionModel> newPositions)
        {
            // Header and footer text are compared raw here, without HTML stripping, so an edit
            // that only changes markup counts as a change.
            bool statusChange = origin.DocumentNumber != newModel.DocumentNumber
                || origin.GarrilixOrderId != newModel.GarrilixOrderId
                || origin.HeaderText != newModel.HeaderText
                || origin.FooterText != newModel.FooterText
                || origin.State != newModel.State
                || origin.GarrilixOrderId != newModel.GarrilixOrderId
                || origin.Visible != newModel.Visible
                || origin.Valid != newModel.Valid;

            bool posRequiredStatusChange = false;
            if (!statusChange)
            {
                posRequiredStatusChange = ListsHaveDifferentItems(origPositions.Select(i => i.Id), newPositions.Select(i => i.Id));

                if (!posRequiredStatusChange)
                {
                    foreach (var origPos in origPositions)
                    {
                        // First always finds a position because the Id sets compared equal above.
                        var newPos = newPositions.Where(i => i.Id == origPos.Id).First();

                        posRequiredStatusChange = origPos.PositionNumber != newPos.PositionNumber
                            || origPos.PositionTypeId != newPos.PositionTypeId
                            || origPos.Description != newPos.Description
                            || origPos.Info != newPos.Info
                            || origPos.Amount != newPos.Amount
                            || origPos.Unit != newPos.Unit
                            || origPos.Valid != newPos.Valid
                            || origPos.Visible != newPos.Visible;

                        if (posRequiredStatusChange) break;
                    }
                }
            }

            return statusChange || posRequiredStatusChange;
        }

        /// <summary>
        /// Positions are compared only when both lists are given. Each matched pair goes through
        /// the private entity-to-entity IsDifferenceInDeliveryNotePos.
        /// </summary>
        public static bool CheckForRequiredStatusChange(Data.Entities.DeliveryNote origin, DeliveryNoteModel newModel,
            List<Data.Entities.DeliveryNotePos> origPositions = null, List<Data.Entities.DeliveryNotePos> newPositions = null)
        {
            bool statusChange = origin.DocumentNumber != newModel.DocumentNumber
                || origin.GarrilixOrderId != newModel.GarrilixOrderId
                || origin.HeaderText != newModel.HeaderText
                || origin.FooterText != newModel.FooterText
                || origin.State != newModel.State
                || origin.GarrilixOrderId != newModel.GarrilixOrderId
                || origin.Visible != newModel.Visible
                || origin.Valid != newModel.Valid;

            bool posRequiredStatusChange = false;
            if (!statusChange && origPositions != null && newPositions != null)
            {
                posRequiredStatusChange = ListsHaveDifferentItems(origPositions.Select(i => i.Id), newPositions.Select(i => i.Id));

                if (!posRequiredStatusChange)
                {
                    foreach (var origPos in origPositions)
                    {
                        var newPos = newPositions.Where(i => i.Id == origPos.Id).First();
                        posRequiredStatusChange = IsDifferenceInDeliveryNotePos(origPos, newPos);
                        if (posRequiredStatusChange) break;
                    }
                }
            }

            return statusChange || posRequiredStatusChange;
        }

        /// <summary>
        /// Compares two objects elementwise
        /// </summary>
        /// <returns>True if there is a difference between the objects</returns>
        private static bool IsDifferenceInDeliveryNotePos(Data.Entities.DeliveryNotePos origPos, Data.Entities.DeliveryNotePos newPos)
        {
            // Any single differing field is enough. String fields use ordinal, case-sensitive
            // equality, so a change of case alone counts.
            return origPos.PositionNumber != newPos.PositionNumber
                || origPos.PositionTypeId != newPos.PositionTypeId
                || origPos.Description != newPos.Description
                || origPos.Info != newPos.Info
                || origPos.Amount != newPos.Amount
                || origPos.Unit != newPos.Unit
                || origPos.Valid != newPos.Valid
                || origPos.Visible != newPos.Visible;
        }
        /// <summary>
        /// Public overload that compares a stored position with a DeliveryNotePositionModel on the
        /// same eight fields.
        /// </summary>
        public static bool IsDifferenceInDeliveryNotePos(Data.Entities.DeliveryNotePos origPos, DeliveryNotePositionModel newPos)
        {
            return origPos.PositionNumber != newPos.PositionNumber
                || origPos.PositionTypeId != newPos.PositionTypeId
                || origPos.Description != newPos.Description
                || origPos.Info != newPos.Info
                || origPos.Amount != newPos.Amount
                || origPos.Unit != newPos.Unit
                || origPos.Valid != newPos.Valid
                || origPos.Visible != newPos.Visible;
        }

        /// <summary>
        /// Walks up from parentId through each ancestor Docu, expiring its activity and mail state.
        /// It stops at a null or non-positive id, or at an id that loads no Docu. Example: parentId
        /// 7, Docu 7 with ParentId 3, and Docu 3 with ParentId null expire 7, then 3, and then the
        /// walk ends.
        /// </summary>
        public static async Task ResetActivityAndMailStateFromParentDocus(int? parentId)
        {
            var pId = parentId;

            while (pId.HasValue && pId.Value > 0)
            {
                var docu = await docuDataService.GetDocuById(pId.Value);

                if (docu != null)
                {
                    // The loaded Docu is expired directly, whatever T is.
                    await LocalActivityStateHelper<Docu>.SetActivityAndMailStateExpiredIfUpToDate(docu);
                    // Moving to the parent's id continues the walk one level higher.
                    pId = docu.ParentId;
                }
                else
                {
                    // A parent missing from local data ends the walk.
                    pId = null;
                }
            }
        }

        /// <summary>
        /// Compares as sets by applying Except in both directions, so order and duplicates are
        /// ignored and the default equality comparer of U applies. For example, [1,2,2] against
        /// [2,1] gives false, and [1,2] against [1,3] gives true. Two empty sequences give false.
        /// </summary>
        private static bool ListsHaveDifferentItems<U>(IEnumerable<U> list1, IEnumerable<U> list2)
        {
            return list1.Except(list2).ToList().Any() || list2.Except(list1).ToList().Any();
        }
    }
}
