using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Document state row kept in step with the server. The local Id and the GarrilixId are
    /// separate keys.
    /// </summary>
    [Table("DocuState")]
    public class DocuState : IEntityWithIdAndGarrilixId
    {
        /// <summary>
        /// SQLite-net assigns this on insert, so it is only meaningful on this device.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }

        public int Kind { get; set; }

        public bool Visible { get; set; }

        public bool Valid { get; set; }

        /// <summary>
        /// The local icon row id. GarrilixIconId below holds the server-side key for the same icon.
        /// </summary>
        public int IconId { get; set; }

        public int GarrilixIconId { get; set; }

        /// <summary>
        /// A flag on the row, so a deleted state still stays in the table.
        /// </summary>
        public bool Deleted { get; set; }
        
    }
}
