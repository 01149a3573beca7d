using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "DocuFile" )]
    public class DocuFile : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public int DocuId { get; set; }
        public int GarrilixDocuId { get; set; }

        public string Subject { get; set; }

        public string Filename { get; set; }
        /// <summary>
        /// Filename is the local name and GarrilixFileName the name in the business software. Keep
        /// both when a file is renamed on either side.
        /// </summary>
        public string GarrilixFileName { get; set; }

        public string ForeignId { get; set; }

        /// <summary>
        /// FileType is a separate column from Type, which holds the 0–3 attachment classification.
        /// </summary>
        public int FileType { get; set; }

        /// <summary>
        /// Attachment type:
        /// 0 = Attachment
        /// 1 = Image
        /// 2 = File type (PDF, DOC, ...)
        /// 3 = can not be distinguished
        /// </summary>
        public int Type { get; set; }

        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// FileSize is a long, so sizes above int's 2,147,483,647 bytes fit.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// The thumbnail bytes are stored in the row itself, so loading many rows loads every
        /// thumbnail.
        /// </summary>
        public byte[] ThumbNail { get; set; }

        public DateTime Created { get; set; }
        public int CreatedUserId { get; set; }
        /// <summary>
        /// ModTime cannot be null here, so an unmodified file holds DateTime.MinValue.
        /// </summary>
        public DateTime ModTime { get; set; }
        public int ModUserId { get; set; }
    }
}
