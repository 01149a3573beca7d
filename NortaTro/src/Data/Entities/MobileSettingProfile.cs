using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// MobileSettingProfile
    /// </summary>
    [Table("MobileSettingProfiles")]
    public class MobileSettingProfile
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
        /// The garrilix id.
        /// </value>
        public int GarrilixId { get; set; }

        /// <summary>
        /// Gets or sets the Client id. 
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        public int ClientId { get; set; }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the Info.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string Info { get; set; }

        /// <summary>
        /// Gets or sets the foreign identifier.
        /// </summary>
        /// <value>
        /// The foreign identifier.
        /// </value>
        public string ForeignId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MobileSettingProfile" /> is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if valid; otherwise, <c>false</c>.
        /// </value>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MobileSettingProfile" /> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible { get; set; }
    }
}
