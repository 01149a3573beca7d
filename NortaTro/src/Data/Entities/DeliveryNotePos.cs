using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "DeliveryNotePos" )]
    public class DeliveryNotePos : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        /// <summary>
        /// HeaderId points to the local DeliveryNote Id and GarrilixHeaderId to the business-software
        /// id. Both are nullable, so a position can exist before either id is known.
        /// </summary>
        public int? HeaderId { get; set; }

        public int? GarrilixHeaderId { get; set; }

        // The order of appearance of the note within the header
        // Position numbers may contain characters.
        // For example "4a" and "4b."
        public string PositionNumber { get; set; }

        public int? PositionTypeId { get; set; }

        public string ForeignId { get; set; }

        // *********************** Not in the export: ***********************

        public string Description { get; set; }

        public string Info { get; set; }

        // Position in export
        public int Sort { get; set; }

        /// <summary>
        /// Amount and the prices are decimal, so money values avoid binary rounding. Null means no
        /// value was given, which is not the same as 0.
        /// </summary>
        public decimal? Amount { get; set; }

        public string Unit { get; set; }

        // For which unit of measurement amount price? (per quantity)
        public int? PricePer { get; set; }

        // sales
        public decimal? Price { get; set; }

        public decimal? PurchasePrice { get; set; }

        public int? ArticleId { get; set; }

        public int? GarrilixArticleId { get; set; }

        public int? StockId { get; set; }

        /// <summary>
        /// ChargeId is free text, not a numeric id.
        /// </summary>
        public string ChargeId { get; set; }

        // Position to which it refers
        public int? ParentId { get; set; }

        /// <summary>
        /// Order links keep local and business-software ids side by side.
        /// OrderPartialGroupPositionId has no Garrilix counterpart.
        /// </summary>
        public int? OrderId { get; set; }
        public int? GarrilixOrderId { get; set; }
        public int? OrderPositionId { get; set; }
        public int? GarrilixOrderPositionId { get; set; }
        public int? OrderPartialGroupPositionId { get; set; }

        public int? EquipmentId { get; set; }

        /// <summary>
        /// Created cannot be null here, while CreatedLocal and ModTimeLocal record device-side
        /// times separately.
        /// </summary>
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public int CreateGarrilixUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public int ModGarrilixUserId { get; set; }

        public DateTime? CreatedLocal { get; set; }
        public DateTime? ModTimeLocal { get; set; }

        public bool Valid { get; set; }
        public bool Visible { get; set; }
    }
}
