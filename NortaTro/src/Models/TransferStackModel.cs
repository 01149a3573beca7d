using NortaTro.Enums;
using System;

namespace NortaTro.Models
{
    /// <summary>
    /// Queue entry for one object transfer. InDate marks the start and OutDate the end of the
    /// transfer.
    /// </summary>
    public class TransferStackModel
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int GarrilixId { get; set; }
        public int StaffId { get; set; }
        /// <summary>
        /// KundenAuftrag, Kunde, KundenTermin
        /// </summary>
        public int ObjectId { get; set; }
        /// <summary>
        /// Wann starte ich den Abgleich
        /// </summary>
        public DateTime InDate { get; set; }
        /// <summary>
        /// Wann ist der Abgleich fertig
        /// </summary>
        public DateTime OutDate { get; set; }
        public string ObjectNumber { get; set; }
        public string ObjectDescription { get; set; }
        /// <summary>
        /// TransferResult is held as a string, not as the TransferResult type.
        /// </summary>
        public string TransferResult { get; set; }
        public TransferStackType Type { get; set; }
        public int GarrilixStaffId { get; set; }
        public DateTime Created { get; set; }
    }
}
