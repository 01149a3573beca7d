/*
 * Sends order member assignments to the server and repairs their local address links. For an
 * insert or update, TransferOrderMemberAssign reads the DocumentOrderMemberAssign row by the stack
 * entry's ObjectId. For a delete, it rebuilds the record from XML stored in the entry's
 * ObjectDescription. Either way the record is mapped to a model that uses server-side ids for
 * address, order and preferred contact objects. The model is posted, and a successful reply
 * deletes the stack entry. UpdateDocumentOrderMemberAssigns runs separately: it fills a local
 * AddressId of 0 from the local Address whose server id matches GarrilixAddressId.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace NortaTro.Services.Data.Transfer
{
    public class TransferOrder : BaseDataService
    {
        IHttpRequestService _httpRequestService { get; }

        TransferStackDataService _transferStackDataService { get; }

        public TransferOrder(LogService logService, IDbService dbService, IHttpRequestService httpRequestService, TransferStackDataService transferStackDataService) : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
            _transferStackDataService = transferStackDataService;
        }

        /// <summary>
        /// isDelete selects where the record comes from: the XML snapshot in ObjectDescription when
        /// true, the local table otherwise. It also sets IsDeleteRecord on the posted model.
        /// </summary>
        public async Task<TransferResult> TransferOrderMemberAssign(TransferStackModel item, bool isDelete = false)
        {
            TransferResult transferResult = new TransferResult();

            try
            {
                var dma = new DocumentOrderMemberAssign();

                if (isDelete)
                {
                    // With no snapshot there is nothing to rebuild. Success is reported without
                    // any request, and this path does not delete the stack entry.
                    if (string.IsNullOrEmpty(item.ObjectDescription))
                    {
                        await _logService.WriteLogAsync("Delete", "ObjectDescription is empty", Enums.LogLevel.Info);
                        transferResult.Success = true;
                        return transferResult;
                    }

                    XmlSerializer xs = new XmlSerializer(typeof(DocumentOrderMemberAssign));
                    StringReader stringReader = new StringReader(item.ObjectDescription);
                    // Prohibiting DTDs and clearing the resolver stops the stored XML from pulling
                    // in DTDs or external resources during deserialization. Malformed XML throws,
                    // and the outer catch logs it.
                    XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                    dma = (DocumentOrderMemberAssign)xs.Deserialize(xmlReader);
                }
                else
                {
                    // A missing row yields null. Null skips the whole send without a log entry and
                    // leaves Success unset.
                    dma = await _dbService.GetItemByLocalIdAsync<DocumentOrderMemberAssign>(item.ObjectId);
                }

                if (dma != null)
                {
                    TransferResult xResult = new TransferResult();
                    // Address, order and preferred email/phone ids are taken from the Garrilix*
                    // fields, so the server receives its own ids, not local ones. A MemberTypeId
                    // not above zero is sent as null; for example, 0 becomes null and 3 stays 3.
                    DocumentOrderMemberAssignModel dmaModel = new DocumentOrderMemberAssignModel {

                        Id = dma.Id,
                        GarrilixId = dma.GarrilixId,
                        ClientId = dma.ClientId,
                        AddressId = dma.GarrilixAddressId,
                        MemberFunction = dma.MemberFunction,
                        EmailList = dma.EmailList,
                        Member = dma.Member,
                        Invited = dma.Invited,
                        Description = dma.Description,
                        Info = dma.Info,
                        MemberTypeId = dma.MemberTypeId > 0 ? dma.MemberTypeId : null,
                        OrderId = dma.GarrilixOrderId,
                        PreferedEmailComObjectId = dma.GarrilixPreferedEmailComObjectId,
                        PreferedPhoneComObjectId = dma.GarrilixPreferedPhoneComObjectId
                    };

                    if (isDelete)
                    {
                        dmaModel.IsDeleteRecord = true;
                    }
                    else
                    {
                        dmaModel.IsDeleteRecord = false;
                    }

                    xResult = await _httpRequestService.PostData<DocumentOrderMemberAssignModel>(dmaModel, "/api/DocumentOrderMemberAssign");
                    transferResult.ErrorString = xResult.ErrorString;
                    // Unlike the email transfer, no positive GarrilixId is required, and the
                    // returned id is not written back to the local row. It is only passed to the
                    // caller.
                    if (xResult.Success && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        await _transferStackDataService.DeleteTransferStackItem(item);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        transferResult.Success = false;
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString(), Enums.LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Only assignments whose local AddressId is 0 are processed. The query goes through
        /// _dbService.AttemptAndRetry with an argument of 10.
        /// </summary>
        public async Task UpdateDocumentOrderMemberAssigns() {
            try
            {
                var memberAssigns = await _dbService.AttemptAndRetry(() => {
                    return database.Table<DocumentOrderMemberAssign>()
                    .Where(i => i.AddressId == 0)
                    .ToListAsync();
                }, 10);
                // When no local Address has the matching server id yet, the AddressId stays 0 and
                // the row is picked up again on a later call.
                foreach (var item in memberAssigns) {

                    var address = await _dbService.GetItemByGarrilixIdAsync<Address>(item.GarrilixAddressId);
                    if (address != null)
                    {
                        // Passes ids rather than the loop item, so the row is re-read before it is
                        // updated. Errors in that helper are caught there, so the loop continues
                        // with the next item.
                        await UpdateDocumentOrderMemberAssignmentSetAddressId(item.Id, address.Id);
                    }
                }

            }
            catch (Exception ex) {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Re-reads the assignment by local id and sets only AddressId. A row that has vanished is
        /// skipped, and errors are logged without being rethrown.
        /// </summary>
        private async Task UpdateDocumentOrderMemberAssignmentSetAddressId(int dmaId, int addressId) {
            try
            {
                var dma = await _dbService.GetItemByLocalIdAsync<DocumentOrderMemberAssign>(dmaId);
                if (dma != null) {
                    dma.AddressId = addressId;
                    await _dbService.UpdateDbEntry(dma);
                }

            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
    }
}
