/*
 * Maps a TransferStack row for one object: its ids, number and description, in and out dates, a
 * result text, a TransferStackType and the owning staff member.
 */
using NortaTro.Enums;
using SQLite;
using System;

namespace NortaTro.Data.Entities
{
    [Table("TransferStack")]
    public class TransferStack
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ObjectId { get; set; }

        public DateTime InDate { get; set; }

        public DateTime OutDate { get; set; }

        public string ObjectNumber { get; set; }

        public string ObjectDescription { get; set; }

        public string TransferResult { get; set; }

        /// <summary>
        /// Type is an enum, which sqlite-net stores as its integer value by default.
        /// </summary>
        public TransferStackType Type { get; set; }

        public int StaffId { get; set; }

        public int GarrilixStaffId { get; set; }

        public int ClientId { get; set; }
    }
}
