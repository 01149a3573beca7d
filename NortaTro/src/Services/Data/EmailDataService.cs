/*
 * Reads and writes Email rows through the shared database service, logging every failure rather
 * than letting it propagate. SendEmail copies an EmailModel into a new Email, stores it, then
 * queues a TransferStack entry of type SendEmail that points at the stored email, and finally
 * raises SyncRequested so a subscriber can carry out the transfer. The read methods run their
 * queries inside AttemptAndRetry and fall back to null or an empty list when an exception still
 * escapes.
 */
using NortaTro.Data;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    public class EmailDataService : BaseDataService
    {
        public delegate Task AsyncEventHandler(object sender, EventArgs e);
        public event AsyncEventHandler SyncRequested;

        public EmailDataService(LogService logService, IDbService dbService) : base(logService, dbService)
        { }

        /// <summary>
        /// Returns null both when no row has this local id and when the query fails, so callers
        /// cannot tell the two apart.
        /// </summary>
        public async Task<Email> GetEmailByIdAsync(int localId)
        {
            try
            {
                return await _dbService.AttemptAndRetry<Email>(() => {
                    return database
                    .Table<Email>()
                    .Where(i => i.Id == localId).FirstOrDefaultAsync();
                });
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return null;
            }
        }

        public async Task SetMailState<T>(T entity, LocalActivityState newState) where T : IEntityForActivity
        {
            try
            {
                // The entity's state is changed before the update, so if UpdateDbEntry throws, the
                // object in memory keeps the new state while the stored row may not.
                entity.MailState = newState;
                await _dbService.UpdateDbEntry(entity);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        public async Task SendEmail(EmailModel newEmail)
        {
            try
            {
                Email email = new Email();
                email.ClientId = newEmail.ClientId;
                email.Sender = newEmail.Sender;
                email.Recipient = newEmail.Recipient;
                email.cc = newEmail.cc;
                email.Subject = newEmail.Subject;
                email.Body = newEmail.Body;
                email.StaffId = newEmail.StaffId;
                email.BaseDocumentId = newEmail.BaseDocumentId;
                email.BaseDocumentType = newEmail.BaseDocumentType;
                email.CreatedUserId = _garrilixStaffId;
                email.SendDate = DateTime.Now;
                email.AddressId = newEmail.AddressId;
                email.AttachmentName = newEmail.AttachmentName;

                await _dbService.InsertDbEntry(email);
                // Read only after InsertDbEntry, so the transfer entry uses whatever id the insert
                // left on the email object.
                var emailId = email.Id;

                var transferObj = new TransferStack()
                {
                    ClientId = email.ClientId,
                    Type = TransferStackType.SendEmail,
                    ObjectId = emailId
                };
                await _dbService.InsertDbEntry(transferObj);

                // Raised after both rows are stored, with null event args; an exception here is
                // caught and logged below, leaving the inserted rows in place.
                await SyncRequested(this, null);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        /// <summary>
        /// Both document id and document type must match; failures are logged and give an empty
        /// list, never null.
        /// </summary>
        public async Task<List<Email>> GetEmailsToDocument(int garrilixDocumentId, BaseDocumentType baseDocumentType)
        {
            try
            {
                return await _dbService.AttemptAndRetry<List<Email>>(() => 
                    database
                    .Table<Email>()
                    .Where(i =>
                        i.BaseDocumentId == garrilixDocumentId &&
                        i.BaseDocumentType == baseDocumentType)
                    .ToListAsync());
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return new List<Email>();
            }
        }
     }
}
