/*
 * Maps a SysMobileSettings row describing a setting by Name, Alias and Description, with Type,
 * TypeSub, Sort and TypeIntern codes.
 */
using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("SysMobileSettings")]
    public class SysMobileSetting
    {
        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public int? Type { get; set; }
        /// <summary>
        /// TypeSub is a string here, unlike the int TypeSub on StaffLocation.
        /// </summary>
        public string TypeSub { get; set; }
        public int? Sort { get; set; }
        public int TypeIntern { get; set; }

        #endregion
    }
}
