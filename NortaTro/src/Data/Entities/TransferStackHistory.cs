/*
 * Maps a TransferStackHistory row with the same fields as TransferStack, except that OutDate is
 * replaced by DeleteDate.
 */
using NortaTro.Enums;
using SQLite;
using System;

namespace NortaTro.Data.Entities
{
    [Table("TransferStackHistory")]
    public class TransferStackHistory
    {
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ObjectId { get; set; }

        public DateTime InDate { get; set; }

        public DateTime DeleteDate { get; set; }

        public string ObjectNumber { get; set; }

        public string ObjectDescription { get; set; }

        public string TransferResult { get; set; }

        /// <summary>
        /// Type uses the same TransferStackType enum as TransferStack, so a row can be copied
        /// across field by field.
        /// </summary>
        public TransferStackType Type { get; set; }

        public int StaffId { get; set; }

        public int GarrilixStaffId { get; set; }

        public int ClientId { get; set; }
    }
}
