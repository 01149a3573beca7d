/*
 * Holds one delivery note as a SQLite-net table row: customer and delivery addresses, grouping
 * ids, audit and sync fields, signature data, and links to an order. Most members are plain
 * auto-properties with no change notification. The exception is IsVisible, which raises
 * PropertyChanged through RaisedOnPropertyChanged so bound views can react. The positions
 * collection is attached in memory alongside the header fields.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace NortaTro.Data.Entities
{
    public class DeliveryNoteWithPositions : INotifyPropertyChanged
    {
        private ObservableCollection<DeliveryNotePos> _deliveryNotePositions;
        /// <summary>
        /// Backing field for IsVisible, kept apart from the Visible column.
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// SQLite-net makes Id the table key and lets the database assign it when a row is
        /// inserted.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string DocumentNumber { get; set; }
        public string ForeignId { get; set; }
        public int DebitorId { get; set; }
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
        public string AddressDeliveryCountryId { get; set; }
        public string AddressDeliveryAddressInfo { get; set; }
        public int? RepresentativeId { get; set; }
        public int? EquipmentId { get; set; }
        public int SubType { get; set; }
        /// <summary>
        /// Visible is a stored column and has no link in this class to IsVisible or its change
        /// event.
        /// </summary>
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public int CreateGarrilixUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public int ModGarrilixUserId { get; set; }
        public int SyncedStateId { get; set; }
        public DateTime SyncDate { get; set; }
        public int TransferStackId { get; set; }
        /// <summary>
        /// SQLite-net stores a byte array as a blob column.
        /// </summary>
        public byte[] Signature { get; set; }
        public string SignatureUrl { get; set; }
        public DateTime SignDate { get; set; }
        public string Signatory { get; set; }
        public string PdfFileUrl { get; set; }
        public string PdfFileName { get; set; }
        public int OrderId { get; set; }
        public int GarrilixOrderId { get; set; }

        /// <summary>
        /// Replacing the whole collection raises no PropertyChanged, so bindings see only item
        /// changes that the ObservableCollection reports itself.
        /// </summary>
        public ObservableCollection<DeliveryNotePos> DeliveryNotePositions
        {
            get { return _deliveryNotePositions; }
            set { _deliveryNotePositions = value; }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                // Passes the name explicitly, though CallerMemberName would supply the same
                // "IsVisible" if the argument were left out.
                RaisedOnPropertyChanged("IsVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no name is passed, CallerMemberName fills in the calling member's name. The
        /// null-conditional call does nothing while no handler is subscribed.
        /// </summary>
        public void RaisedOnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }

	    /// <summary>
	    /// SQLite-net needs a public parameterless constructor to create instances when it reads
	    /// rows back.
	    /// </summary>
	    public DeliveryNoteWithPositions ()
	    {
	    }
}
}
