/*
 * SQLite-net table of document types for one client, keyed locally by an auto-incremented Id and
 * matched to server rows through GarrilixId, as with the other entities here.
 */
using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("DocuType")]
    public class DocuType : IEntityWithIdAndGarrilixId
    {
        /// <summary>
        /// Local key assigned by SQLite-net on insert. Server references go through GarrilixId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public int Type { get; set; }
        public int GarrilixType { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// Nullable, so a document type may have no sort position at all.
        /// </summary>
        public int? Sort { get; set; }
        public bool MainDocu { get; set; }
        public bool SubDocu { get; set; }
        public string ForeignId { get; set; }
        /// <summary>
        /// Both text block ids are nullable, so a type may have no header or footer text block.
        /// </summary>
        public int? HeaderTextBlockId { get; set; }
        public int? FooterTextBlockId { get; set; }
        public bool HideTextInput { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
    }
}
