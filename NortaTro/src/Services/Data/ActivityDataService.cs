using NortaTro.Data;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Activities ("Aktivitäten") recorded on documents: a PDF created for a delivery note,
    /// proof of performance or documentation, or an e-mail sent for one. They are stored locally,
    /// queued as InsertActivity and mark the document's activity or mail state as up to date.
    /// </summary>
    public class ActivityDataService : BaseDataService
    {
        /// <summary>
        /// Type code of an activity for a created PDF.
        /// </summary>
        public const string ActivityTypeCodePdfCreated = "PdfCreated";

        /// <summary>
        /// Type code of an activity for a sent e-mail (the sync cleanup looks for this code).
        /// </summary>
        public const string ActivityTypeCodeMailSent = "MailSent";

        #region Services

        private TransferStackDataService _transferStackDataService { get; }

        #endregion

        public ActivityDataService(LogService logService, IDbService dbService, TransferStackDataService transferStackDataService) : base(logService, dbService)
        {
            _transferStackDataService = transferStackDataService;
        }

        #region Create

        /// <summary>
        /// Records an activity for entity, which is a DeliveryNote, ProofOfPerformance or Docu
        /// (a PDF was created: url is its download address, fileName the server's file name) or an
        /// Email (the e-mail was sent; the activity belongs to the e-mail's base document). The
        /// document's server id is taken from the entity; documentGarrilixId is used only when the
        /// entity has none yet. Returns the local Id of the activity, or 0 when none was made.
        /// </summary>
        public async Task<int> CreateActivity<T>(int documentGarrilixId, string url, T entity, string fileName) where T : class, IEntityWithIdAndGarrilixId
        {
            try
            {
                if (entity == null)
                    return 0;

                BaseDocumentType baseDocumentType;
                int baseDocumentLocalId;
                int baseDocumentGarrilixId;
                int garrilixOrderId;
                string subject;
                string info;
                string typeCode;
                // The document whose state becomes UpToDate, and whether it is the mail state.
                IEntityForActivity stateEntity;
                bool isMail = false;

                switch (entity)
                {
                    case DeliveryNote deliveryNote:
                        baseDocumentType = BaseDocumentType.DeliveryNote;
                        baseDocumentLocalId = deliveryNote.Id;
                        baseDocumentGarrilixId = deliveryNote.GarrilixId;
                        garrilixOrderId = deliveryNote.GarrilixOrderId;
                        subject = $"Lieferschein {deliveryNote.DocumentNumber} - PDF erstellt";
                        stateEntity = deliveryNote;
                        break;
                    case ProofOfPerformance proofOfPerformance:
                        baseDocumentType = BaseDocumentType.ProofOfPerformance;
                        baseDocumentLocalId = proofOfPerformance.Id;
                        baseDocumentGarrilixId = proofOfPerformance.GarrilixId;
                        garrilixOrderId = proofOfPerformance.GarrilixOrderId;
                        subject = $"Regiebericht {proofOfPerformance.DocumentNumber} - PDF erstellt";
                        stateEntity = proofOfPerformance;
                        break;
                    case Docu docu:
                        baseDocumentType = BaseDocumentType.Documentation;
                        baseDocumentLocalId = docu.Id;
                        baseDocumentGarrilixId = docu.GarrilixId;
                        garrilixOrderId = docu.GarrilixOrderId;
                        subject = $"Dokumentation {docu.Number} - PDF erstellt";
                        stateEntity = docu;
                        break;
                    case Email email:
                        isMail = true;
                        baseDocumentType = email.BaseDocumentType ?? BaseDocumentType.OutgoingEmail;
                        baseDocumentGarrilixId = email.BaseDocumentId ?? 0;
                        subject = $"E-Mail gesendet: {email.Subject}";
                        stateEntity = await GetDocumentByGarrilixId(baseDocumentType, baseDocumentGarrilixId);
                        baseDocumentLocalId = (stateEntity as IEntityWithIdAndGarrilixId)?.Id ?? 0;
                        garrilixOrderId = GetGarrilixOrderId(stateEntity);
                        // An e-mail without a base document is its own document.
                        if (stateEntity == null)
                        {
                            baseDocumentType = BaseDocumentType.OutgoingEmail;
                            baseDocumentLocalId = email.Id;
                            baseDocumentGarrilixId = email.GarrilixId;
                        }
                        break;
                    default:
                        return 0;
                }

                if (isMail)
                {
                    typeCode = ActivityTypeCodeMailSent;
                    info = string.IsNullOrEmpty(fileName) ? ((Email)(object)entity).Recipient : fileName;
                }
                else
                {
                    typeCode = ActivityTypeCodePdfCreated;
                    if (baseDocumentGarrilixId == 0)
                        baseDocumentGarrilixId = documentGarrilixId;
                    info = string.IsNullOrEmpty(fileName) ? url : fileName + "\n" + url;
                }

                // The activity type is looked up by its name; 0 when the server has no such type.
                string typeName = typeCode;
                var activityType = await _dbService.AttemptAndRetry(() =>
                    database.Table<ActivityType>().Where(i => i.Name == typeName).FirstOrDefaultAsync(), 10);

                var activity = new Activity
                {
                    ClientId = _clientId,
                    ActivityDate = DateTime.Today,
                    CreatedLocal = DateTime.Now,
                    CreatedGarrilixStaffId = _garrilixStaffId,
                    ActivityTypeId = activityType?.GarrilixId ?? 0,
                    ActivityTypeCode = typeCode,
                    BaseDocumentType = baseDocumentType,
                    BaseDocumentId = baseDocumentLocalId,
                    BaseDocumentGarrilixId = baseDocumentGarrilixId,
                    GarrilixOrderId = garrilixOrderId,
                    Subject = subject,
                    Info = info,
                    Valid = true,
                    Visible = true
                };

                // The queue entry refers to activity.Id, which the insert fills in.
                await _dbService.InsertDbEntry(activity);

                var transIn = new TransferStack
                {
                    Type = TransferStackType.InsertActivity,
                    InDate = DateTime.Now,
                    ObjectId = activity.Id,
                    ObjectDescription = subject,
                    GarrilixStaffId = App.garrilixStaffId,
                    ClientId = activity.ClientId,
                };
                await _transferStackDataService.InsertTransferStackItemAsync(transIn);

                if (stateEntity != null)
                {
                    if (isMail)
                    {
                        stateEntity.MailState = LocalActivityState.UpToDate;
                        await _dbService.UpdateDbEntry(stateEntity);
                    }
                    else
                    {
                        await SetActivityState(stateEntity, LocalActivityState.UpToDate);
                    }
                }

                return activity.Id;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return 0;
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// The state is set on the passed entity before the write, so the entity keeps the new
        /// state in memory even if the update fails.
        /// </summary>
        public async Task SetActivityState<T>(T entity, LocalActivityState newState) where T : IEntityForActivity
        {
            try
            {
                entity.ActivityState = newState;
                await _dbService.UpdateDbEntry(entity);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// After a document reached the server: its activities, recorded with the document's
        /// local id, get the server id, which TransferActivity sends as the base document.
        /// </summary>
        public async Task ActivitySetBaseDocumentGarrilixId(BaseDocumentType baseDocumentType, int localDocumentId, int garrilixDocumentId)
        {
            try
            {
                List<Activity> activities = await _dbService.AttemptAndRetry(() =>
                    database.Table<Activity>().Where(i => i.BaseDocumentType == baseDocumentType && i.BaseDocumentId == localDocumentId).ToListAsync(), 10);

                foreach (Activity activity in activities.Where(i => i.BaseDocumentGarrilixId != garrilixDocumentId))
                {
                    activity.BaseDocumentGarrilixId = garrilixDocumentId;
                    await _dbService.UpdateDbEntry(activity);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        #endregion

        #region Helpers

        private async Task<IEntityForActivity> GetDocumentByGarrilixId(BaseDocumentType baseDocumentType, int garrilixId)
        {
            if (garrilixId <= 0)
                return null;

            switch (baseDocumentType)
            {
                case BaseDocumentType.DeliveryNote:
                    return await _dbService.GetItemByGarrilixIdAsync<DeliveryNote>(garrilixId);
                case BaseDocumentType.ProofOfPerformance:
                    return await _dbService.GetItemByGarrilixIdAsync<ProofOfPerformance>(garrilixId);
                case BaseDocumentType.Documentation:
                    return await _dbService.GetItemByGarrilixIdAsync<Docu>(garrilixId);
                default:
                    return null;
            }
        }

        private static int GetGarrilixOrderId(IEntityForActivity document)
        {
            switch (document)
            {
                case DeliveryNote deliveryNote:
                    return deliveryNote.GarrilixOrderId;
                case ProofOfPerformance proofOfPerformance:
                    return proofOfPerformance.GarrilixOrderId;
                case Docu docu:
                    return docu.GarrilixOrderId;
                default:
                    return 0;
            }
        }

        #endregion
    }
}
