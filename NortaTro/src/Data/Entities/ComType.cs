using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "ComTypes" )]
    public class ComType : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// SysComTypeId is a single int with no local/GarrilixId pair, unlike the other references.
        /// </summary>
        public int SysComTypeId { get; set; }

        public int? Sort { get; set; }

        public bool Visible { get; set; }
    }
}
