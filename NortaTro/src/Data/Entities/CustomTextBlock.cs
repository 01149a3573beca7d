/*
 * Stores user text blocks in the CustomTextBlocks table; unlike most entities here, it has no
 * GarrilixId or ClientId, only the local key.
 */
using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "CustomTextBlocks" )]
    public class CustomTextBlock 
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }
        public string Text { get; set; }

        public string Target { get; set; }

        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        /// <summary>
        /// Only ModTime is nullable, so a block can lack a modification time while Created always
        /// holds one.
        /// </summary>
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
    }
}
