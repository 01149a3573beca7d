/*
 * Holds one email together with the ids that link it to staff, address, order, documentation and a
 * base document. It also holds attachment details and flags that choose which order or
 * documentation members receive it. Only the recipients collection raises a change notification
 * when it is replaced; every other property is a plain auto-property that raises none.
 */
using System;
using NortaTro.Enums;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using NortaTro.Models.Interfaces;
using System.Collections.ObjectModel;

namespace NortaTro.Models
{
    public class EmailModel : TransferModelBase, System.ComponentModel.INotifyPropertyChanged
    {
        public string Sender { get; set; }
        public string Recipient { get; set; }
        public string cc { get; set; }
        public string bcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public byte State { get; set; }
        public string Info { get; set; }
        public int? StaffId { get; set; }
        public int? AddressId { get; set; }
        public BaseDocumentType? BaseDocumentType { get; set; }
        public int? BaseDocumentId { get; set; }
        public string ForeignId { get; set; }

        public DateTime Created { get; set; }
        public int CreatedUserId { get; set; }
        public DateTime SendDate { get; set; }
        public DateTime ModTime { get; set; }
        public int ModUserId { get; set; }

        public string AttachmentName { get; set; }
        public bool FileFromServer { get; set; }
        public string DownloadPdfUrl { get; set; }

        /// <summary>
        /// DocuId and OrderId hold local ids; the nullable Garrilix ids hold the office-side ids
        /// and stay null until the record is known there.
        /// </summary>
        public int DocuId { get; set; }
        public int? GarrilixDocuId { get; set; }

        public int OrderId { get; set; }
        public int? GarrilixOrderId { get; set; }

        public int? GarrilixStaffId { get; set; }

        public int GarrilixDocuFileId { get; set; }

        public bool SendEmailToOrderMember { get; set; }
        public bool SendEmailToDocuMember { get; set; }


        /// <summary>
        /// Backing field for the recipients list; adding or removing items raises events from the
        /// ObservableCollection itself, not through this property.
        /// </summary>
        ObservableCollection<AddressComObjectModel> _emailRecipientsAddressComObjectModels;
        public ObservableCollection<AddressComObjectModel> EmailRecipientsAddressComObjectModels
        {
            get { return _emailRecipientsAddressComObjectModels; }
            // The setter compares references, so assigning the same collection instance again
            // raises no property-changed notification.
            set
            {
                if (_emailRecipientsAddressComObjectModels != value)
                {
                    _emailRecipientsAddressComObjectModels = value;
                    OnPropertyChanged(nameof(EmailRecipientsAddressComObjectModels));
                }
            }
        }

    }
}
