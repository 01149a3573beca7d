/*
 * Uploads one queued email to the server and records the server's id on the local row. Transfer
 * loads the Email named by the stack entry's ObjectId, copies it into an EmailModel with
 * PrepareEmailModel and posts it to /api/Email. Only a successful reply with no error text and a
 * positive server id leads to the follow-up steps: EmailSetGarrilixId stores that id, the stack
 * entry is deleted and an activity is created. Any other outcome is logged and the stack entry is
 * kept.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using System;
using System.Threading.Tasks;

namespace NortaTro.Services.Data.Transfer
{
    public class TransferEmail : BaseDataService
    {
        IHttpRequestService _httpRequestService { get; }
        TransferStackDataService _transferStackDataService { get; }
        ActivityDataService _activityDataService { get; }

        public TransferEmail(LogService logService, IDbService dbService, IHttpRequestService httpRequestService, TransferStackDataService transferStackDataService, ActivityDataService activityDataService) : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
            _transferStackDataService = transferStackDataService;
            _activityDataService = activityDataService;
        }

        /// <summary>
        /// item.ObjectId is the local row id of the email. The result carries the server's
        /// ErrorString in every case that gets a reply, but Success and GarrilixId are set only on
        /// the success path.
        /// </summary>
        public async Task<TransferResult> Transfer(TransferStackModel item)
        {
            TransferResult transferResult = new TransferResult();
            try
            {
                Email email = await _dbService.GetItemByLocalIdAsync<Email>(item.ObjectId);
                if (email != null)
                {
                    // The local id is captured before mapping because the model's Id is sent to
                    // the server, and the same local id is used later for the activity.
                    int saveId = email.Id;
                    EmailModel e = PrepareEmailModel(email);
                    e.Id = saveId;
                    TransferResult xResult = await _httpRequestService.PostData<EmailModel>(e, "/api/Email");
                    // The error text is copied before the outcome is checked, so callers see the
                    // server message even when the transfer fails.
                    transferResult.ErrorString = xResult.ErrorString;
                    // All three checks must hold. For example, Success true with GarrilixId 0
                    // falls into the else branch: it only logs, and the stack entry stays.
                    if (xResult.Success && string.IsNullOrEmpty(xResult.ErrorString) && xResult.GarrilixId > 0)
                    {
                        // The server id is stored before the stack entry is deleted.
                        // EmailSetGarrilixId catches its own exceptions, so a failed local update
                        // does not stop the deletion.
                        await EmailSetGarrilixId(email, xResult.GarrilixId);
                        await _transferStackDataService.DeleteTransferStackItem(item);
                        await _activityDataService.CreateActivity(saveId, "", email, "");
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString(), Enums.LogLevel.Error);
                    }
                }
                else
                {
                    // When no local email has that id, the stack entry is not deleted, so it
                    // remains for later runs.
                    await _logService.WriteLogAsync("Übertragung nicht erfolgreich", "Id " + item.ObjectId.ToString() + " not found", Enums.LogLevel.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. The caller gets whatever was set on the
                // result before the failure.
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Mutates the passed entity and persists it. Errors are logged and swallowed, so the
        /// caller cannot tell if the save failed.
        /// </summary>
        async Task EmailSetGarrilixId(Email email, int garrilixId)
        {
            try
            {
                email.GarrilixId = garrilixId;
                await _dbService.UpdateDbEntry(email);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }

        }

        /// <summary>
        /// A field-by-field copy. GarrilixId is included, so the post also carries any server id
        /// the row already has.
        /// </summary>
        EmailModel PrepareEmailModel(Email email)
        {
            return new EmailModel
            {
                AddressId = email.AddressId,
                BaseDocumentId = email.BaseDocumentId,
                BaseDocumentType = email.BaseDocumentType,
                bcc = email.bcc,
                Body = email.Body,
                cc = email.cc,
                ClientId = email.ClientId,
                Created = email.Created,
                CreatedUserId = email.CreatedUserId,
                ForeignId = email.ForeignId,
                Id = email.Id,
                Info = email.Info,
                Recipient = email.Recipient,
                SendDate = email.SendDate,
                Sender = email.Sender,
                StaffId = email.StaffId,
                State = email.State,
                Subject = email.Subject,
                AttachmentName = email.AttachmentName,
                GarrilixId = email.GarrilixId
            };
        }
    }
}
