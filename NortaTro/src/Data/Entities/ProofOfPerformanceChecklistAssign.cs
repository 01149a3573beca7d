using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// A single checklist field value recorded for a proof of performance. Text values go in
    /// ValueCharacter, binary values in ValueBinary.
    /// </summary>
    [Table("ProofOfPerformanceChecklistAssigns")]
    public class ProofOfPerformanceChecklistAssign : IEntityWithIdAndGarrilixId
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the garrilix identifier.
        /// </summary>
        /// <value>
        /// The garrilix identifier.
        /// </value>
        public int GarrilixId { get; set; }

        /// <summary>
        /// Gets or sets the client identifier.
        /// </summary>
        /// <value>
        /// The client identifier.
        /// </value>
        public int ClientId { get; set; }

        /// <summary>
        /// Gets or sets the header identifier.
        /// </summary>
        /// <value>
        /// The header identifier.
        /// </value>
        public int HeaderId { get; set; }

        /// <summary>
        /// Local id of the proof of performance row. HeaderId above holds the server-side header
        /// id.
        /// </summary>
        public int LocalHeaderId { get; set; }

        /// <summary>
        /// Gets or sets the checklist identifier.
        /// </summary>
        /// <value>
        /// The checklist identifier.
        /// </value>
        public int ChecklistId { get; set; }

        /// <summary>
        /// Gets or sets the field identifier.
        /// </summary>
        /// <value>
        /// The field identifier.
        /// </value>
        public int FieldId { get; set; }

        /// <summary>
        /// Gets or sets the fieldname.
        /// </summary>
        /// <value>
        /// The fieldname.
        /// </value>
        public string Fieldname { get; set; }

        /// <summary>
        /// Gets or sets the value character.
        /// </summary>
        /// <value>
        /// The value character.
        /// </value>
        public string ValueCharacter { get; set; }

        /// <summary>
        /// Gets or sets the value binary.
        /// </summary>
        /// <value>
        /// The value binary.
        /// </value>
        public byte[] ValueBinary { get; set; }

        /// <summary>
        /// Gets or sets the type of the value binary.
        /// </summary>
        /// <value>
        /// The type of the value binary.
        /// </value>
        public string ValueBinaryType { get; set; }

        /// <summary>
        /// Gets or sets the create user identifier.
        /// </summary>
        /// <value>
        /// The create user identifier.
        /// </value>
        public int CreateUserId { get; set; }

        /// <summary>
        /// Gets or sets the mod user identifier.
        /// </summary>
        /// <value>
        /// The mod user identifier.
        /// </value>
        public int ModUserId { get; set; }

        /// <summary>
        /// Local creation time. Nullable for rows that came from the server.
        /// </summary>
        public DateTime? CreatedLocal { get; set; }

        /// <summary>
        /// Local modification time. It is kept apart from any server-side time.
        /// </summary>
        public DateTime? ModTimeLocal { get; set; }
    }
}
