using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// MobileSettingProfileSetting
    /// </summary>
    [Table("MobileSettingProfileSettings")]
    public class MobileSettingProfileSetting
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the Garrilix id.
        /// </summary>
        /// <value>
        /// The garrilix identifier.
        /// </value>
        public int GarrilixId { get; set; }

        /// <summary>
        /// Gets or sets the Client id.
        /// </summary>
        /// <value>
        /// The client identifier.
        /// </value>
        public int ClientId { get; set; }

        /// <summary>
        /// Gets or sets the mobile setting profile identifier.
        /// </summary>
        /// <value>
        /// The mobile setting profile identifier.
        /// </value>
        public int? MobileSettingProfileId { get; set; }

        /// <summary>
        /// Gets or sets the system setting identifier.
        /// </summary>
        /// <value>
        /// The system setting identifier.
        /// </value>
        public int? SysSettingId { get; set; }

        /// <summary>
        /// Gets or sets the Value
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }
    }
}
