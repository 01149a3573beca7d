using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Links a proof of performance to a document. Each side is stored both as a local id and as a
    /// server id.
    /// </summary>
    [Table("ProofOfPerformanceDocuAssign")]
    public class ProofOfPerformanceDocuAssign
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// Local id of the proof of performance. PopGarrilixId holds the server id of the same row.
        /// </summary>
        public int PopLocalId { get; set; }
        public int PopGarrilixId { get; set; }
        /// <summary>
        /// Local id of the document. DocuGarrilixId holds its server id.
        /// </summary>
        public int DocuLocalId { get; set; }
        public int DocuGarrilixId { get; set; }
    }
}
