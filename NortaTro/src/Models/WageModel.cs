/*
 * Holds one wage booking for the wage lists and for transfer. PrepareWageModel copies a stored
 * Wage into a fresh model and derives TimeFrom and TimeTo from full date-times when only those are
 * stored. The display properties are recomputed on every read. CombineDateAndTime chooses between
 * an explicit start or end and Date plus a time of day, and DateString and InfoString build
 * German-formatted text from those results and from FormatAmount.
 */
using System;
using NortaTro.Data.Entities;

namespace NortaTro.Models
{
    /// <summary>
    /// Wage (time or quantity) booking as shown in the wage lists and as sent to /api/Wages. The
    /// name properties (StaffName, WageTypeName, ...) are filled by whoever prepares the model; the
    /// *String and *Display properties are computed from the fields.
    /// </summary>
    public class WageModel : TransferModelBase
    {
        #region Properties
        /// <summary>
        /// Day of the booking. Without it DateString is empty, and CombineDateAndTime uses only its
        /// day part.
        /// </summary>
        public DateTime? Date { get; set; }
        public int? StaffId { get; set; }
        public int GarrilixStaffId { get; set; }
        public int WageTypeId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? AmountProofed { get; set; }
        public decimal? AmountOrder { get; set; }
        public string Description { get; set; }
        public string DescriptionOrder { get; set; }
        public string Info { get; set; }
        public string InfoOrder { get; set; }
        public int? ArticleId { get; set; }
        public decimal? Costs { get; set; }
        public decimal? CostsProofed { get; set; }
        public decimal? Price { get; set; }
        public int? OrderId { get; set; }
        public string OrderName { get; set; }
        public string OrderNumber { get; set; }
        public string OrderSubject { get; set; }
        public int? GarrilixOrderId { get; set; }
        public int? Kind { get; set; }
        public int? AppointmentId { get; set; }
        public int? AvbId { get; set; }
        public int? OrderPositionId { get; set; }
        public int? DeliverynoteId { get; set; }
        public int? EquipmentId { get; set; }
        public int? GroupId1 { get; set; }
        public int? GroupId2 { get; set; }
        public int? GroupId3 { get; set; }
        public string ReferenceId1 { get; set; }
        public string ReferenceId2 { get; set; }
        public string ReferenceId3 { get; set; }
        /// <summary>
        /// Time of day only. It is used just when TimeFromDate is null, by adding it to Date's day.
        /// </summary>
        public TimeSpan? TimeFrom { get; set; }
        public TimeSpan? TimeTo { get; set; }
        /// <summary>
        /// Full start date-time. When set, it is used as is and TimeFrom is ignored for display.
        /// </summary>
        public DateTime? TimeFromDate { get; set; }
        public DateTime? TimeToDate { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public string BookingInfo { get; set; }
        public DateTime? Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        /// <summary>
        /// Local id of the booking as text, sent so the server can tell which device row it got.
        /// </summary>
        public string WageIdClient { get; set; }
        public bool Billable { get; set; }
        public bool AfterEffort { get; set; }
        public int? OrderPartGroupId { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsEditable { get; set; }
        /// <summary>
        /// PrepareWageModel does not copy this flag, so a prepared model has it false until the
        /// caller sets it.
        /// </summary>
        public bool IsDeletable { get; set; }

        /// <summary>
        /// PrepareWageModel leaves these names null. InfoString skips WageTypeName while it is null
        /// or empty.
        /// </summary>
        public string StaffName { get; set; }
        public string WageTypeName { get; set; }
        public string WageGroup1Name { get; set; }
        public string WageGroup2Name { get; set; }
        public string WageGroup3Name { get; set; }
        public string OrderPartialGroupName { get; set; }
        #endregion

        #region Display
        /// <summary>
        /// A booking of wage kind 0 (or without a kind) is a time booking.
        /// </summary>
        public bool IsWageTimeType => Kind == null || Kind == 0;

        /// <summary>
        /// Start as date and time: TimeFromDate, else Date plus TimeFrom.
        /// </summary>
        public DateTime? TimeFromDisplay => CombineDateAndTime(TimeFromDate, TimeFrom);

        /// <summary>
        /// End as date and time: TimeToDate, else Date plus TimeTo.
        /// </summary>
        public DateTime? TimeToDisplay => CombineDateAndTime(TimeToDate, TimeTo);

        /// <summary>
        /// Date and time range, e.g. "Mo 03.07.2024 08:15 - 12:45".
        /// </summary>
        public string DateString
        {
            get
            {
                // With no date nothing is shown, even when TimeFromDate or TimeToDate is set.
                if (Date == null)
                {
                    return string.Empty;
                }

                // The de-DE culture fixes the German day abbreviation and the dd.MM.yyyy order
                // whatever the device culture is. For example, 3 July 2024 yields the date part
                // 03.07.2024.
                string result = Date.Value.ToString("ddd dd.MM.yyyy", new System.Globalization.CultureInfo("de-DE"));
                // The end time is appended only when a start exists, so an end on its own is never
                // displayed.
                if (TimeFromDisplay != null)
                {
                    // Only the 24-hour time is printed. A TimeFromDate on another day than Date
                    // still appears after Date's day.
                    result += " " + TimeFromDisplay.Value.ToString("HH:mm");
                    if (TimeToDisplay != null)
                    {
                        // For example, TimeFrom 08:15 and TimeTo 12:45 give "... 08:15 - 12:45".
                        result += " - " + TimeToDisplay.Value.ToString("HH:mm");
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// A null amount gives an empty string, which InfoString then leaves out.
        /// </summary>
        public string AmountString => FormatAmount(Amount);

        public string AmountOrderString => FormatAmount(AmountOrder);

        public string AmountProofedString => FormatAmount(AmountProofed);

        /// <summary>
        /// Order, wage type and amount on one line, e.g. "4711 Muster GmbH | Arbeitszeit | 4,50".
        /// </summary>
        public string InfoString
        {
            get
            {
                var parts = new System.Collections.Generic.List<string>();
                // The number and the name are joined first and then trimmed, so a missing part
                // leaves no stray space. With both null, " " trims to empty and the order part is
                // dropped.
                string order = (OrderNumber + " " + OrderName).Trim();
                if (!string.IsNullOrEmpty(order))
                {
                    parts.Add(order);
                }
                if (!string.IsNullOrEmpty(WageTypeName))
                {
                    parts.Add(WageTypeName);
                }
                if (!string.IsNullOrEmpty(AmountString))
                {
                    parts.Add(AmountString);
                }
                // For example, OrderNumber 4711 with no OrderName, a null WageTypeName and Amount
                // 4.5 give "4711 | 4,50". With nothing set the result is empty.
                return string.Join(" | ", parts);
            }
        }

        /// <summary>
        /// Check mark once the booking has a server id, otherwise the sync (rotate) glyph.
        /// </summary>
        public string SyncStateIcon => GarrilixId > 0 ? "\uF00C" : "\uF021";

        /// <summary>
        /// An explicit date-time is returned unchanged. Otherwise .Date first drops Date's own time
        /// and the time of day is added, so Date 03.07.2024 14:00 with time 08:15 gives 03.07.2024
        /// 08:15. A TimeSpan over 24 hours rolls into the next day.
        /// </summary>
        private DateTime? CombineDateAndTime(DateTime? dateTime, TimeSpan? time)
        {
            if (dateTime != null)
            {
                return dateTime;
            }
            // Date and the time are both required; if either is missing the result is null, and
            // DateString shows no start or no end.
            if (Date != null && time != null)
            {
                return Date.Value.Date + time.Value;
            }
            return null;
        }

        /// <summary>
        /// Always two decimals with a German decimal comma and no thousands grouping. For example,
        /// 4.5 gives "4,50" and 1234.567 gives "1234,57".
        /// </summary>
        private static string FormatAmount(decimal? amount)
        {
            return amount.HasValue ? amount.Value.ToString("0.00", new System.Globalization.CultureInfo("de-DE")) : string.Empty;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds a new model from the stored booking with the same ids (Id local, GarrilixId
        /// server). A booking that only has full date-times gets TimeFrom/TimeTo from them,
        /// seconds dropped.
        /// </summary>
        public WageModel PrepareWageModel(Wage wage)
        {
            // A null input gives a null result, not an empty model, so callers must check.
            if (wage == null)
            {
                return null;
            }

            // A new instance is built and returned. The model this is called on stays unchanged.
            var model = new WageModel
            {
                Id = wage.Id,
                GarrilixId = wage.GarrilixId,
                ClientId = wage.ClientId,
                Date = wage.Date,
                StaffId = wage.StaffId,
                GarrilixStaffId = wage.GarrilixStaffId,
                WageTypeId = wage.WageTypeId,
                Amount = wage.Amount,
                AmountProofed = wage.AmountProofed,
                AmountOrder = wage.AmountOrder,
                Description = wage.Description,
                DescriptionOrder = wage.DescriptionOrder,
                Info = wage.Info,
                InfoOrder = wage.InfoOrder,
                ArticleId = wage.ArticleId,
                Costs = wage.Costs,
                CostsProofed = wage.CostsProofed,
                Price = wage.Price,
                OrderId = wage.OrderId,
                OrderName = wage.OrderName,
                OrderNumber = wage.OrderNumber,
                OrderSubject = wage.OrderSubject,
                GarrilixOrderId = wage.GarrilixOrderId,
                Kind = wage.Kind,
                AppointmentId = wage.AppointmentId,
                AvbId = wage.AvbId,
                OrderPositionId = wage.OrderPositionId,
                DeliverynoteId = wage.DeliverynoteId,
                EquipmentId = wage.EquipmentId,
                GroupId1 = wage.GroupId1,
                GroupId2 = wage.GroupId2,
                GroupId3 = wage.GroupId3,
                ReferenceId1 = wage.ReferenceId1,
                ReferenceId2 = wage.ReferenceId2,
                ReferenceId3 = wage.ReferenceId3,
                TimeFrom = wage.TimeFrom,
                TimeTo = wage.TimeTo,
                TimeFromDate = wage.TimeFromDate,
                TimeToDate = wage.TimeToDate,
                Valid = wage.Valid,
                Visible = wage.Visible,
                BookingInfo = wage.BookingInfo,
                Created = wage.Created,
                CreateUserId = wage.CreateUserId,
                ModTime = wage.ModTime,
                ModUserId = wage.ModUserId,
                WageIdClient = wage.WageIdClient,
                Billable = wage.Billable,
                AfterEffort = wage.AfterEffort,
                OrderPartGroupId = wage.OrderPartGroupId,
                ErrorMessage = wage.ErrorMessage,
                IsReadOnly = wage.IsReadOnly,
                IsEditable = wage.IsEditable
            };

            // Only a missing time is filled. An existing TimeFrom is kept even when it differs
            // from TimeFromDate.
            if (model.TimeFrom == null && model.TimeFromDate != null)
            {
                var timeFromDate = model.TimeFromDate.Value;
                // Seconds and fractions are dropped, so 08:15:42 gives TimeFrom 08:15:00.
                model.TimeFrom = new TimeSpan(timeFromDate.Hour, timeFromDate.Minute, 0);
            }
            if (model.TimeTo == null && model.TimeToDate != null)
            {
                var timeToDate = model.TimeToDate.Value;
                // Same truncation for the end time.
                model.TimeTo = new TimeSpan(timeToDate.Hour, timeToDate.Minute, 0);
            }

            return model;
        }
        #endregion
    }
}
