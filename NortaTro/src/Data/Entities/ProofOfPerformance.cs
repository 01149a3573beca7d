using System;
using SQLite;
using NortaTro.Enums;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Proof of performance header. It holds a copy of the order address and texts together with
    /// the signature and PDF data.
    /// </summary>
    [Table("ProofOfPerformances")]
    public class ProofOfPerformance : IEntityForActivity, IEntityWithIdAndGarrilixId
    {
        /// <summary>
        /// Local key assigned on insert. Server matching uses GarrilixId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        /// <summary>
        /// External id kept as text, unlike Order.ForeignId, which is an int.
        /// </summary>
        public string ForeignId { get; set; }// externe id

        public string DocumentNumber { get; set; }

        public int? DebitorId { get; set; }

        /// <summary>
        /// Local order row id. GarrilixOrderId holds the server id of the same order.
        /// </summary>
        public int OrderId { get; set; }

        public int GarrilixOrderId { get; set; }

        public string Name1 { get; set; }

        public string Name2 { get; set; }

        public string Name3 { get; set; }

        public string Street { get; set; }

        public string Location { get; set; }

        public string ZipCode { get; set; }

        public int? CountryId { get; set; }

        public string AddressInfo { get; set; }

        public string Subject { get; set; }

        public string HeaderText { get; set; }

        public string FooterText { get; set; }

        public DateTime? Date { get; set; }

        public int State { get; set; }

        public int? DepartmentId { get; set; }

        public int? CostCenterId { get; set; }

        public int? AddressDeliveryId { get; set; }

        public string AddressDeliveryName1 { get; set; }

        public string AddressDeliveryName2 { get; set; }

        public string AddressDeliveryName3 { get; set; }

        public string AddressDeliveryStreet { get; set; }

        public string AddressDeliveryLocation { get; set; }

        public string AddressDeliveryZipCode { get; set; }

        /// <summary>
        /// Kept as int here while Order.AddressDeliveryCountryId is a string, so copying between
        /// them needs a conversion.
        /// </summary>
        public int? AddressDeliveryCountryId { get; set; }

        public string AddressDeliveryAddressInfo { get; set; }

        public bool Visible { get; set; }

        public bool Valid { get; set; }

        public bool Deleted { get; set; }

        public int CreateUserId { get; set; }

        public int CreateGarrilixUserId { get; set; }

        public int ModUserId { get; set; }

        public DateTime Created { get; set; }

        public DateTime? ModTime { get; set; }

        public int ModGarrilixUserId { get; set; }

        public string PdfFileUrl { get; set; }

        public string PdfFileName { get; set; }

        /// <summary>
        /// Sync state value, stored together with SyncDate.
        /// </summary>
        public int SyncedStateId { get; set; }

        /// <summary>
        /// Non-nullable, so a row never synced reads DateTime.MinValue.
        /// </summary>
        public DateTime SyncDate { get; set; }

        public int TransferStackId { get; set; }

        /// <summary>
        /// Raw signature bytes. SignatureUrl is a separate download location for the signature.
        /// </summary>
        public byte[] Signature { get; set; }

        /// <summary>
        /// Gets or sets the Url, for downloading the signature.
        /// </summary>
        /// <value>
        /// The signature URL.
        /// </value>
        public string SignatureUrl { get; set; }

        /// <summary>
        /// Non-nullable. An unsigned row reads DateTime.MinValue, so check IsSigned rather than
        /// this date.
        /// </summary>
        public DateTime SignDate { get; set; }

        /// <summary>
        /// Name of the signing person, stored as free text.
        /// </summary>
        public string Signatory { get; set; }

        /// <summary>
        /// Pdf File Path
        /// </summary>
        /// <value>
        /// The pdf path.
        /// </value>
        public string PdfPath { get; set; }

        /// <summary>
        /// Date and Time of Pdf file creation
        /// </summary>
        /// <value>
        /// The pdf created.
        /// </value>
        public DateTime? PdfCreated { get; set; }

        /// <summary>
        /// Date and Time of Pdf file update
        /// </summary>
        /// <value>
        /// The pdf modified.
        /// </value>
        public DateTime? PdfModified { get; set; }

        /// <summary>
        /// For Pdf Document create from new page
        /// </summary>
        /// <value>
        ///   <c>true</c> if [new page]; otherwise, <c>false</c>.
        /// </value>
        public bool NewPage { get; set; }

        /// <summary>
        /// Local creation time on the device, separate from Created.
        /// </summary>
        public DateTime? CreatedLocal { get; set; }

        /// <summary>
        /// Local modification time on the device, separate from ModTime.
        /// </summary>
        public DateTime? ModTimeLocal { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is signed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is signed; otherwise, <c>false</c>.
        /// </value>
        public bool IsSigned { get; set; }

        /// <summary>
        /// Gets or sets the mail state.
        /// </summary>
        /// <value>
        /// The mail state.
        /// </value>
        public LocalActivityState MailState { get; set; }

        /// <summary>
        /// Gets or sets the activity state.
        /// </summary>
        /// <value>
        /// The activity state.
        /// </value>
        public LocalActivityState ActivityState { get; set; }
    }

}
