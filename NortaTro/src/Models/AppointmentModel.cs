using System;
using System.ComponentModel;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Appointment as exchanged with the server and shown in the scheduler and on the dashboard.
    /// In a model from the server OrderId, OwnerStaffId, ImportantId, DepartmentId and StaffId are
    /// server ids. The display texts (staff, type, state, order) are filled by the screen that
    /// lists the appointments.
    /// </summary>
    public class AppointmentModel : TransferModelBase, INotifyPropertyChanged, IModelForSyncDown
    {
        private string _staffName;
        private string _typeString;
        private string _stateString;
        private string _orderNumber;
        private string _orderName1;
        private string _orderSubject;
        private string _orderAddressDeliveryTextLine;
        private string _orderAddressDeliveryTextBlock;

        #region Appointment fields
        /// <summary>
        /// Server id of the appointment as read by one of the two sync update variants
        /// (SyncDataService.GetData); the others use Id.
        /// </summary>
        public int AppointmentId { get; set; }
        public int? TypeId { get; set; }
        public string Subject { get; set; }
        public string Info { get; set; }
        public int? AddressId { get; set; }
        public int? OrderId { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public bool DateFixed { get; set; }
        public string Location { get; set; }
        public string Street { get; set; }
        public bool? AllDayEvent { get; set; }
        public string ZipCode { get; set; }
        public int? ZoneId { get; set; }
        public int? DepartmentId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
        public int? OwnerStaffId { get; set; }
        public int? ImportantId { get; set; }
        /// <summary>
        /// 1 = New, 2 = Active, 3 = Completed
        /// </summary>
        public int StateId { get; set; }
        public int StaffId { get; set; }
        public string ForeignId { get; set; }
        public int? EquipmentEventId { get; set; }
        public DateTime? ModTime { get; set; }
        public int? ModUserId { get; set; }
        #endregion

        #region Display
        /// <summary>
        /// Date text of the appointment, e.g. "Mo 03.06.2024 08:00 bis 03.06.2024 10:00", or only
        /// the start date for an all-day appointment.
        /// </summary>
        public string DateString => GetDateString(DateFrom, DateTo, AllDayEvent);

        public string StaffName
        {
            get => _staffName;
            set
            {
                if (_staffName != value)
                {
                    _staffName = value;
                    OnPropertyChanged("StaffName");
                }
            }
        }

        public string TypeString
        {
            get => _typeString;
            set
            {
                if (_typeString != value)
                {
                    _typeString = value;
                    OnPropertyChanged("TypeString");
                }
            }
        }

        /// <summary>
        /// Name of the appointment state. While no name is set, the fixed state scale of StateId
        /// is shown (Neu, Aktiv, Erledigt).
        /// </summary>
        public string StateString
        {
            get
            {
                if (!string.IsNullOrEmpty(_stateString))
                {
                    return _stateString;
                }

                switch (StateId)
                {
                    case 1:
                        return "Neu";
                    case 2:
                        return "Aktiv";
                    case 3:
                        return "Erledigt";
                    default:
                        return string.Empty;
                }
            }
            set
            {
                if (_stateString != value)
                {
                    _stateString = value;
                    OnPropertyChanged("StateString");
                }
            }
        }

        public string OrderNumber
        {
            get => _orderNumber;
            set
            {
                if (_orderNumber != value)
                {
                    _orderNumber = value;
                    OnPropertyChanged("OrderNumber");
                }
            }
        }

        public string OrderName1
        {
            get => _orderName1;
            set
            {
                if (_orderName1 != value)
                {
                    _orderName1 = value;
                    OnPropertyChanged("OrderName1");
                }
            }
        }

        public string OrderSubject
        {
            get => _orderSubject;
            set
            {
                if (_orderSubject != value)
                {
                    _orderSubject = value;
                    OnPropertyChanged("OrderSubject");
                }
            }
        }

        /// <summary>
        /// Delivery address of the order in one line.
        /// </summary>
        public string OrderAddressDeliveryTextLine
        {
            get => _orderAddressDeliveryTextLine;
            set
            {
                if (_orderAddressDeliveryTextLine != value)
                {
                    _orderAddressDeliveryTextLine = value;
                    OnPropertyChanged("OrderAddressDeliveryTextLine");
                }
            }
        }

        /// <summary>
        /// Delivery address of the order, one part a line.
        /// </summary>
        public string OrderAddressDeliveryTextBlock
        {
            get => _orderAddressDeliveryTextBlock;
            set
            {
                if (_orderAddressDeliveryTextBlock != value)
                {
                    _orderAddressDeliveryTextBlock = value;
                    OnPropertyChanged("OrderAddressDeliveryTextBlock");
                }
            }
        }
        #endregion

        /// <summary>
        /// Date text of a stored appointment in the same form as DateString: the short day name
        /// without dots, then the start date, and for appointments that are not all-day the start
        /// time and " bis " with end date and time.
        /// </summary>
        public static string GetAppointmentDateString(Appointment appointment)
        {
            if (appointment == null)
            {
                return string.Empty;
            }
            return GetDateString(appointment.DateFrom, appointment.DateTo, appointment.AllDayEvent);
        }

        private static string GetDateString(DateTime dateFrom, DateTime dateTo, bool? allDayEvent)
        {
            var dayOfWeek = dateFrom.ToString("ddd").Replace(".", "");

            if (allDayEvent == true)
            {
                return dayOfWeek + " " + dateFrom.ToShortDateString();
            }

            return dayOfWeek + " " + dateFrom.ToShortDateString() + " " + dateFrom.ToShortTimeString() + " bis " + dateTo.ToShortDateString() + " " + dateTo.ToShortTimeString();
        }

        /// <summary>
        /// Builds the local appointment the way SyncDataService.GetData updates one: server ids go into
        /// the Garrilix columns and the local order, importance and owner ids are looked up from
        /// them (null when not stored locally). A missing ModUserId is stored as 0.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var appointment = new Appointment
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                Subject = Subject,
                Info = Info,
                DateFixed = DateFixed,
                DateFrom = DateFrom,
                DateTo = DateTo,
                AllDayEvent = AllDayEvent,
                AddressId = AddressId,
                GarrilixDepartmentId = DepartmentId,
                ForeignId = ForeignId,
                Location = Location,
                EquipmentEventId = EquipmentEventId,
                GarrilixImportantId = ImportantId,
                GarrilixOwnerStaffId = OwnerStaffId,
                TypeId = TypeId,
                GarrilixOrderId = OrderId,
                ZoneId = ZoneId,
                ZipCode = ZipCode,
                StateId = StateId,
                GarrilixStaffId = StaffId,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted,
                SyncDate = DateTime.Today,
                ModUserId = ModUserId ?? 0
            };
            appointment.DateString = GetAppointmentDateString(appointment);

            if (ImportantId.HasValue)
            {
                appointment.ImportantId = (await dbService.GetItemByGarrilixIdAsync<AppointmentImportant>(ImportantId.Value))?.Id;
            }

            if (OwnerStaffId.HasValue)
            {
                appointment.OwnerStaffId = (await dbService.GetItemByGarrilixIdAsync<Staff>(OwnerStaffId.Value))?.Id;
            }

            if (OrderId.HasValue)
            {
                appointment.OrderId = (await dbService.GetItemByGarrilixIdAsync<Order>(OrderId.Value))?.Id;
            }

            return appointment;
        }
    }
}
