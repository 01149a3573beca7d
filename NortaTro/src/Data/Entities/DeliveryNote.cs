/*
 * Delivery note header, mapped with SQLite attributes, implementing both IEntityForActivity and
 * IEntityWithIdAndGarrilixId. Its positions are separate DeliveryNotePos rows, whose HeaderId and
 * GarrilixHeaderId refer back to a note. The row holds a main address, a second delivery address,
 * texts, a signature with signatory and date, PDF references and timestamps. It also keeps sync
 * bookkeeping in SyncedStateId, SyncDate and TransferStackId, and two LocalActivityState values.
 */
using System;
using SQLite;
using NortaTro.Enums;

namespace NortaTro.Data.Entities
{
    [Table( "DeliveryNotes" )]
    public class DeliveryNote : IEntityForActivity, IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string DocumentNumber { get; set; }

        public string ForeignId { get; set; }

        public int DebitorId { get; set; }

        /// <summary>
        /// Name1 to Name3, Street, Location, ZipCode, CountryId and AddressInfo form the main
        /// address, and the AddressDelivery fields below mirror them for a second address.
        /// </summary>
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
        public string InfoConstruction { get; set; }
        public string Info { get; set; }

        public DateTime? Date { get; set; }

        public int State { get; set; }

        public int? DepartmentId { get; set; }
        public int? CostCenterId { get; set; }

        public int? DocumentHeaderGroup1Id { get; set; }
        public int? DocumentHeaderGroup2Id { get; set; }
        public int? DocumentHeaderGroup3Id { get; set; }
        public int? DocumentHeaderGroup4Id { get; set; }

        public int? ZoneId { get; set; }

        public int? AddressDeliveryId { get; set; }
        public string AddressDeliveryName1 { get; set; }
        public string AddressDeliveryName2 { get; set; }
        public string AddressDeliveryName3 { get; set; }
        public string AddressDeliveryStreet { get; set; }
        public string AddressDeliveryLocation { get; set; }
        public string AddressDeliveryZipCode { get; set; }
        /// <summary>
        /// AddressDeliveryCountryId is a string, whereas the main CountryId is a nullable int, so
        /// copying one into the other needs a conversion.
        /// </summary>
        public string AddressDeliveryCountryId { get; set; }
        public string AddressDeliveryAddressInfo { get; set; }

        public int? RepresentativeId { get; set; }
        public int? EquipmentId { get; set; }
        public int SubType { get; set; }

        public int? EquipmentEventId { get; set; }

        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Creation and modification each record both a local and a Garrilix user id. CreatedLocal
        /// and ModTimeLocal further down are separate nullable timestamps.
        /// </summary>
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public int CreateGarrilixUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public int ModGarrilixUserId { get; set; }

        // Synchronisation state:
        // 0 = Unchanged
        // 1 = Changed
        // 2 = Changed but already synchronized to K+
        public int SyncedStateId { get; set; }

        /// <summary>
        /// SyncDate is not nullable, so a note that has never been synchronized still holds a
        /// value, which is DateTime.MinValue unless it is set.
        /// </summary>
        public DateTime SyncDate { get; set; }

        public int TransferStackId { get; set; }

        /// <summary>
        /// Signature stores raw bytes in the row, and SignatureUrl stores a location string.
        /// SignDate is not nullable, so an unsigned note still carries a date value.
        /// </summary>
        public byte[] Signature { get; set; }
        public string SignatureUrl { get; set; }

        public DateTime SignDate { get; set; }
        public string Signatory { get; set; }

        /// <summary>
        /// The PDF is referenced through PdfFileUrl, PdfFileName and PdfPath. PdfCreated and
        /// PdfModified stay null until they are set.
        /// </summary>
        public string PdfFileUrl { get; set; }
        public string PdfFileName { get; set; }

        /// <summary>
        /// OrderId and GarrilixOrderId cannot be null, so a note without an order holds 0.
        /// </summary>
        public int OrderId { get; set; }
        public int GarrilixOrderId { get; set; }

        public string PdfPath { get; set; }
        public DateTime? PdfCreated { get; set; }
        public DateTime? PdfModified { get; set; }

        public bool NewPage { get; set; }

        public DateTime? CreatedLocal { get; set; }
        public DateTime? ModTimeLocal { get; set; }

        // no longer used, 2020-09
        public bool IsSigned { get; set; }

        /// <summary>
        /// mail_scheduled: the activity is waiting to be sent. no meaning anymore as "sync" handles it
        /// mail_sent: no longer used
        /// mail_none: if a new record is created
        /// </summary>
        public LocalActivityState MailState { get; set; }

        /// <summary>
        /// ActivityState is a second LocalActivityState kept apart from MailState, so the two can
        /// hold different values.
        /// </summary>
        public LocalActivityState ActivityState { get; set; }
    }
}
