/*
 * Builds a display row for a recently used item from its stored record. ConvertFromEntity copies
 * the record's local id, type and last-used time into a new model, then loads the referenced
 * record by local id through the database service and fills the description, date text and German
 * item label. Setting ItemType also picks Icon for every listed type. Each branch may also supply
 * a server order id, which is stored and then used to load the order behind OrderDescription. If
 * the referenced record is missing, the fields it would supply stay unset and the order id stays
 * 0.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Icons;
using NortaTro.Services.Database;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NortaTro.Models
{
    public class RecentlyUsedItemModel
    {
        private RecentlyUsedItemType _itemType;
        /// <summary>
        /// The setter assigns Icon as a side effect, so Icon follows whatever type was set last. A
        /// type with no case here leaves Icon unchanged.
        /// </summary>
        public RecentlyUsedItemType ItemType
        {
            get
            {
                return _itemType;
            }
            set
            {
                _itemType = value;

                switch (value)
                {
                   
                    case RecentlyUsedItemType.Wage:
                        this.Icon = ModuleIcons.Wage;
                        break;
                    case RecentlyUsedItemType.DeliveryNote:
                        Icon = ModuleIcons.DeliveryNotes;
                        break;
                    case RecentlyUsedItemType.ProofOfPerformance:
                        Icon = ModuleIcons.ProofOfPerformance;
                        break;
                    case RecentlyUsedItemType.Documentation:
                        Icon = ModuleIcons.Documentation;
                        break;
                    // DocuFile items share the documentation icon.
                    case RecentlyUsedItemType.DocuFile:
                        Icon = ModuleIcons.Documentation;
                        break;
                    case RecentlyUsedItemType.Appointment:
                        Icon = ModuleIcons.Appointments;
                        break;
                    case RecentlyUsedItemType.OrderPartialGroup:
                        Icon = ModuleIcons.OrderPartialGroups;
                        break;
                }
            }
        }
        public DateTime LastUsed { get; set; }
        public int ItemLocalId { get; set; }
        public int OrderGarrilixId { get; set; }
        public string Description { get; set; }
        public string OrderDescription { get; set; }
        public int GarrilixStaffId { get; set; }
        public string StaffName { get; set; }

        /// <summary>
        /// Icon is written by the ItemType setter, so setting ItemType after Icon overwrites Icon
        /// for every listed type.
        /// </summary>
        public string Icon { get; set; }
        public string ItemName { get; set; }
        public string DateString { get; set; }

        /// <summary>
        /// Does not read this instance's fields; it returns a new model. The lookups are awaited
        /// one after another, and there is one more for the order at the end.
        /// </summary>
        public async Task<RecentlyUsedItemModel> ConvertFromEntity(RecentlyUsedItems entity, IDbService dbService)
        {
            // Assigning ItemType in the initializer runs its setter, so Icon is already set on the
            // result.
            var result = new RecentlyUsedItemModel(){
                ItemLocalId = entity.ItemLocalId,
                ItemType = entity.ItemType,
                LastUsed = entity.LastUsed,
            };

            // Stays 0 when the type has no branch or the referenced record is not found.
            int garrilixOrderId = 0;

            switch (result.ItemType)
            {
                case RecentlyUsedItemType.Wage:
                    var wage = (await dbService.GetItemByLocalIdAsync<Data.Entities.Wage>(result.ItemLocalId));

                    if (wage !=  null)
                    {
                        result.Description = wage.Description;
                        // Date is nullable. Null gives an empty string; otherwise the text is
                        // day.month.four-digit year with dots.
                        result.DateString = wage.Date != null ? Convert.ToDateTime(wage.Date).ToString("dd.MM.yyyy") : "";

                        // Staff is looked up by server staff id; if none is found, StaffName stays
                        // null.
                        var staff = (await dbService.GetItemByGarrilixIdAsync<Data.Entities.Staff>(wage.GarrilixStaffId));

                        if (staff != null)
                        {
                            result.StaffName = staff.Name;
                        }

                        // A null order id on the wage becomes 0.
                        garrilixOrderId = wage.GarrilixOrderId != null ? Convert.ToInt32(wage.GarrilixOrderId) : 0;
                    }
                    // The label is set even when the wage is missing. The Documentation, DocuFile
                    // and OrderPartialGroup branches set it only when their record exists.
                    result.ItemName = "Tagesbuchung";
                    break;

                case RecentlyUsedItemType.DeliveryNote:
                    var deliveryNote = (await dbService.GetItemByLocalIdAsync<Data.Entities.DeliveryNote>(result.ItemLocalId));

                    if (deliveryNote != null)
                    {
                        result.Description = deliveryNote.DocumentNumber;
                        result.DateString = deliveryNote.Date != null ? Convert.ToDateTime(deliveryNote.Date).ToString("dd.MM.yyyy") : "";

                        garrilixOrderId = deliveryNote.GarrilixOrderId;
                    }
                    result.ItemName = "Lieferschein";

                    break;

                case RecentlyUsedItemType.ProofOfPerformance:
                    var proofOfPerformance = (await dbService.GetItemByLocalIdAsync<Data.Entities.ProofOfPerformance>(result.ItemLocalId));

                    if (proofOfPerformance != null)
                    {
                        result.Description = proofOfPerformance.DocumentNumber;
                        result.DateString = proofOfPerformance.Date != null ? Convert.ToDateTime(proofOfPerformance.Date).ToString("dd.MM.yyyy") : "";

                        garrilixOrderId = proofOfPerformance.GarrilixOrderId;
                    }
                    result.ItemName = "Regiebericht";
                    break;
                case RecentlyUsedItemType.Documentation:
                    var docu = (await dbService.GetItemByLocalIdAsync<Data.Entities.Docu>(result.ItemLocalId));

                    if (docu != null)
                    {
                        // DocuDate is formatted directly with no null check, unlike the Wage and
                        // DeliveryNote dates.
                        result.DateString = docu.DocuDate.ToString("dd.MM.yyyy");
                        garrilixOrderId = docu.GarrilixOrderId;
                        result.ItemName = "Dokumentation";
                        result.Description = docu.Subject;
                    }

                    break;
                case RecentlyUsedItemType.DocuFile:
                    var file = (await dbService.GetItemByLocalIdAsync<Data.Entities.DocuFile>(result.ItemLocalId));

                    if (file != null)
                    {
                        // The file's DocuId is used as the local id of its parent docu. If that
                        // parent is missing, nothing is filled even though the file itself was
                        // found.
                        var fileDocu = (await dbService.GetItemByLocalIdAsync<Data.Entities.Docu>(file.DocuId));

                        if (fileDocu != null)
                        {
                            result.ItemName = "Dateien";
                            // Joins the parent subject and the file subject with " - " before any
                            // shortening.
                            result.Description = fileDocu.Subject + " - " + file.Subject;
                            result.DateString = fileDocu.DocuDate.ToString("dd.MM.yyyy");

                             // On a phone, a description longer than 60 characters becomes its
                             // first 60 characters plus "..." (63 in all). On a tablet or desktop,
                             // cutLengthIphone (150) is the limit. Other idioms are not shortened.
                             // An 80-character description is cut on a phone but kept whole on a
                             // tablet.
                             int cutLength = 60;
                             int cutLengthIphone = 150;

                            // Test auf Phone
                            if (Device.Idiom == TargetIdiom.Phone && result.Description.Length > cutLength)
                            {
                                result.Description = result.Description.Substring(0, cutLength) + "...";
                            }
                            // oder Tablet/Desktop?
                            else if ((Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop) && result.Description.Length > cutLengthIphone)
                            {
                                result.Description = result.Description.Substring(0, cutLengthIphone) + "...";
                            }


                            garrilixOrderId = fileDocu.GarrilixOrderId;
                        }
                    }
                    break;
                case RecentlyUsedItemType.Appointment:
                    var appointment = (await dbService.GetItemByLocalIdAsync<Data.Entities.Appointment>(result.ItemLocalId));

                    if (appointment != null)
                    {
                        result.Description = appointment.Subject;
                        // The appointment's date text comes from
                        // AppointmentModel.GetAppointmentDateString, not from the dd.MM.yyyy
                        // formatting used in the other branches.
                        result.DateString = AppointmentModel.GetAppointmentDateString(appointment);
                        // A null order id on the appointment becomes 0.
                        garrilixOrderId = appointment.GarrilixOrderId != null ? Convert.ToInt32(appointment.GarrilixOrderId) : 0;
                    }

                    result.ItemName = "Termin";

                    break;
                case RecentlyUsedItemType.OrderPartialGroup:
                    var partialGroup = (await dbService.GetItemByLocalIdAsync<Data.Entities.OrderPartialGroup>(result.ItemLocalId));

                    if (partialGroup != null)
                    {
                        // Shown as "number - name".
                        result.Description = partialGroup.Number + " - " + partialGroup.Name;

                        // When Date is null, DateString stays null here rather than becoming an
                        // empty string.
                        if (partialGroup.Date != null)
                        {
                            result.DateString = partialGroup.Date.Value.ToString("dd.MM.yyyy");
                        }

                        garrilixOrderId = partialGroup.OrderGarrilixId;
                        result.ItemName = "Abschnitt";
                    }
                
                    break;

                // Types without a branch fill nothing beyond the copied fields, and the order id
                // stays 0.
                default:
                    break;
            }

            // Set even when it is 0.
            result.OrderGarrilixId = garrilixOrderId;
            // The order lookup uses the server order id and runs even when the id is 0.
            var order = (await dbService.GetItemByGarrilixIdAsync<Data.Entities.Order>(garrilixOrderId));

            if (order != null)
            {
                // Shown as "document number - name - subject".
                result.OrderDescription = order.DocumentNumber + " - " + order.Name1 + " - " + order.Subject;
            }

            return result;
        }
    }
}
