using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "DocuAttribute" )]
    public class DocuAttribute : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Type and GarrilixType are separate, so the local type code need not equal the
        /// business-software code.
        /// </summary>
        public int Type { get; set; } // numeric,text,link

        public int GarrilixType { get; set; }

        public bool Visible { get; set; }

        public string ForeignId { get; set; }

        public bool Valid { get; set; }
        public bool Deleted { get; set; }
    }
}
