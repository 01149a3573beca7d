/*
 * Edits one stored appointment, starting from the entry an appointment list passed in.
 * InitializeAsync loads the entity by local id, copies its texts into AppointmentToEdit, keeps the
 * start and end in _dateFrom and _dateTo, and fills the type, state and staff lists with the
 * current selection. The four date and time text fields only display and accept input:
 * ApplyDateAndTimeStrings parses them back into the two DateTime fields, and ShowDateAndTime
 * rewrites them. The calendar overlay and the all-day checkbox change those fields directly.
 * Saving first applies the typed text, then writes everything onto the loaded entity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Edits an appointment (EditAppointmentView): subject, info, start and end date and time,
    /// all day, type, state and staff. Reached with the appointment list's AppointmentModel (Id is
    /// the local id); saving queues the appointment and, for a new staff member, the reassignment.
    /// </summary>
    public class EditAppointmentViewModel : ViewModelBase
    {
        #region VARIABLES
        private readonly AppointmentDataService _appointmentDataService;
        private readonly StaffDataService _staffDataService;

        /// <summary>
        /// Display formats only; TryParseDateAndTime accepts looser input.
        /// </summary>
        private const string DateFormat = "dd.MM.yyyy";
        private const string TimeFormat = "HH:mm";

        /// <summary>
        /// The entity loaded in InitializeAsync and changed in place on save. It stays null if
        /// loading failed, and saving then does nothing.
        /// </summary>
        private Appointment _appointment;
        /// <summary>
        /// _dateFrom and _dateTo hold the start and end in force; the text fields are parsed into
        /// them and refreshed from them.
        /// </summary>
        private DateTime _dateFrom;
        private DateTime _dateTo;
        /// <summary>
        /// 0 when the calendar edits the start date, any other value when it edits the end date.
        /// </summary>
        private int _calendarDateIndex;
        /// <summary>
        /// Passed to ShowOverlay and replaced by its result, so the next opening can reuse the
        /// overlay view.
        /// </summary>
        private DateSelectionCalendarView _dateSelectionCalendarView;
        #endregion

        #region CONSTRUCTOR
        public EditAppointmentViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            AppointmentDataService appointmentDataService, StaffDataService staffDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _appointmentDataService = appointmentDataService;
            _staffDataService = staffDataService;
        }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Leaving any one of the four fields re-parses all four and rewrites them in standard
        /// form.
        /// </summary>
        public ICommand AppointmentStartDateEditorUnfocusedCommand => new Command(() => ApplyDateAndTimeStrings());
        public ICommand AppointmentStartTimeEditorUnfocusedCommand => new Command(() => ApplyDateAndTimeStrings());
        public ICommand AppointmentEndDateEditorUnfocusedCommand => new Command(() => ApplyDateAndTimeStrings());
        public ICommand AppointmentEndTimeEditorUnfocusedCommand => new Command(() => ApplyDateAndTimeStrings());
        public ICommand OpenCalendarButtonClickedCommand => new Command<string>((dateIndex) => ExecuteOpenCalendarButtonClicked(dateIndex));
        public ICommand CloseCalendarView => new Command(() => ExecuteCloseCalendarView());
        /// <summary>
        /// Choosing today also closes the calendar, which applies the date.
        /// </summary>
        public ICommand CalendarSelectTodayClicked => new Command(() => { CalendarSelectedDate = DateTime.Today; ExecuteCloseCalendarView(); });
        public ICommand AllDayEventCheckboxClickedCommand => new Command(() => ExecuteAllDayEventCheckboxClicked());
        public ICommand SaveAppointment => new Command(async () => await ExecuteSaveAppointment());
        public ICommand BackButtonClickedCommand => new Command(async () => await BackButtonPressed());
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The appointment as edited on the screen, with the order texts of the list entry.
        /// </summary>
        private AppointmentModel _appointmentToEdit;
        public AppointmentModel AppointmentToEdit
        {
            get => _appointmentToEdit;
            set => SetProperty(ref _appointmentToEdit, value);
        }

        private string _appointmentStartDateString;
        public string AppointmentStartDateString
        {
            get => _appointmentStartDateString;
            set => SetProperty(ref _appointmentStartDateString, value);
        }

        private string _appointmentStartTimeString;
        public string AppointmentStartTimeString
        {
            get => _appointmentStartTimeString;
            set => SetProperty(ref _appointmentStartTimeString, value);
        }

        private string _appointmentEndDateString;
        public string AppointmentEndDateString
        {
            get => _appointmentEndDateString;
            set => SetProperty(ref _appointmentEndDateString, value);
        }

        private string _appointmentEndTimeString;
        public string AppointmentEndTimeString
        {
            get => _appointmentEndTimeString;
            set => SetProperty(ref _appointmentEndTimeString, value);
        }

        private DateTime _calendarSelectedDate;
        public DateTime CalendarSelectedDate
        {
            get => _calendarSelectedDate;
            set => SetProperty(ref _calendarSelectedDate, value);
        }

        private bool _isAllDayEvent;
        public bool IsAllDayEvent
        {
            get => _isAllDayEvent;
            set => SetProperty(ref _isAllDayEvent, value);
        }

        private ObservableCollection<AppointmentType> _appointmentTypes = new ObservableCollection<AppointmentType>();
        public ObservableCollection<AppointmentType> AppointmentTypes
        {
            get => _appointmentTypes;
            set => SetProperty(ref _appointmentTypes, value);
        }

        private AppointmentType _selectedAppointmentType;
        public AppointmentType SelectedAppointmentType
        {
            get => _selectedAppointmentType;
            set => SetProperty(ref _selectedAppointmentType, value);
        }

        private ObservableCollection<AppointmentState> _appointmentStates = new ObservableCollection<AppointmentState>();
        public ObservableCollection<AppointmentState> AppointmentStates
        {
            get => _appointmentStates;
            set => SetProperty(ref _appointmentStates, value);
        }

        private AppointmentState _selectedAppointmentState;
        public AppointmentState SelectedAppointmentState
        {
            get => _selectedAppointmentState;
            set => SetProperty(ref _selectedAppointmentState, value);
        }

        private ObservableCollection<Staff> _appointmentStaffs = new ObservableCollection<Staff>();
        public ObservableCollection<Staff> AppointmentStaffs
        {
            get => _appointmentStaffs;
            set => SetProperty(ref _appointmentStaffs, value);
        }

        private Staff _selectedAppointmentStaff;
        public Staff SelectedAppointmentStaff
        {
            get => _selectedAppointmentStaff;
            set => SetProperty(ref _selectedAppointmentStaff, value);
        }
        #endregion

        #region INITIALIZE
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;
                // A navigation parameter that is not an AppointmentModel throws here; the
                // exception is logged and the screen stays empty.
                var listItem = (AppointmentModel)navigationData;
                _appointment = await _appointmentDataService.GetAppointmentByLocalIdAsync(listItem.Id);
                // The texts come from the stored entity, and the order fields from the list entry.
                AppointmentToEdit = new AppointmentModel
                {
                    Id = _appointment.Id,
                    GarrilixId = _appointment.GarrilixId,
                    Subject = _appointment.Subject,
                    Info = _appointment.Info,
                    OrderNumber = listItem.OrderNumber,
                    OrderName1 = listItem.OrderName1,
                    OrderSubject = listItem.OrderSubject,
                    OrderAddressDeliveryTextBlock = listItem.OrderAddressDeliveryTextBlock
                };
                _dateFrom = _appointment.DateFrom;
                _dateTo = _appointment.DateTo;
                // Only true counts as all day.
                IsAllDayEvent = _appointment.AllDayEvent == true;
                // Fills the four text fields before the lists are loaded.
                ShowDateAndTime();

                // A null list from the service becomes an empty collection.
                AppointmentTypes = new ObservableCollection<AppointmentType>(await _appointmentDataService.GetAllAppointmentTypesAsync() ?? new List<AppointmentType>());
                // The stored ids are Garrilix ids. When nothing matches, the selection is null and
                // saving keeps the stored id.
                SelectedAppointmentType = AppointmentTypes.FirstOrDefault(t => t.GarrilixId == _appointment.TypeId);
                AppointmentStates = new ObservableCollection<AppointmentState>(await _appointmentDataService.GetAllAppointmentStatesAsync() ?? new List<AppointmentState>());
                SelectedAppointmentState = AppointmentStates.FirstOrDefault(s => s.GarrilixId == _appointment.StateId);
                AppointmentStaffs = new ObservableCollection<Staff>(await _staffDataService.GetAllStaffs());
                SelectedAppointmentStaff = AppointmentStaffs.FirstOrDefault(s => s.GarrilixId == _appointment.GarrilixStaffId);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region DATE AND TIME
        /// <summary>
        /// Takes the typed start and end (date "dd.MM.yyyy", time "HH:mm"); a part that can't be
        /// read keeps its previous value, and the fields show the values in force.
        /// </summary>
        private void ApplyDateAndTimeStrings()
        {
            // Start and end are parsed independently. If either the date or the time of one side
            // can't be read, that side keeps both its previous date and time, and ShowDateAndTime
            // then overwrites the typed text with the values in force.
            if (TryParseDateAndTime(AppointmentStartDateString, AppointmentStartTimeString, out var dateFrom))
                _dateFrom = dateFrom;
            if (TryParseDateAndTime(AppointmentEndDateString, AppointmentEndTimeString, out var dateTo))
                _dateTo = dateTo;
            ShowDateAndTime();
        }

        private static bool TryParseDateAndTime(string date, string time, out DateTime result)
        {
            result = DateTime.MinValue;
            // Day and month may have one or two digits, and the year two or four. The time may be
            // "9:30", "9.30" or just "9" (09:00); "%H" lets the single custom specifier "H" stand
            // alone. Both parts must parse, and an impossible day such as the 31st of a 30-day
            // month fails.
            if (!DateTime.TryParseExact(date?.Trim(), new[] { "d.M.yyyy", "d.M.yy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
                || !DateTime.TryParseExact(time?.Trim(), new[] { "H:mm", "H.mm", "%H" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var clock))
                return false;
            // Joins the parsed day with the time of day of the parsed time.
            result = day.Date + clock.TimeOfDay;
            return true;
        }

        private void ShowDateAndTime()
        {
            // The invariant culture keeps "." and ":" as written in the format, whatever the
            // device's culture.
            AppointmentStartDateString = _dateFrom.ToString(DateFormat, CultureInfo.InvariantCulture);
            AppointmentStartTimeString = _dateFrom.ToString(TimeFormat, CultureInfo.InvariantCulture);
            AppointmentEndDateString = _dateTo.ToString(DateFormat, CultureInfo.InvariantCulture);
            AppointmentEndTimeString = _dateTo.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The calendar for the start (dateIndex "0") or end ("1") date.
        /// </summary>
        private void ExecuteOpenCalendarButtonClicked(string dateIndex)
        {
            // Applies typed text that has not yet been left, so closing the calendar does not
            // overwrite it.
            ApplyDateAndTimeStrings();
            // Throws if dateIndex is not a number. Any number other than 0 selects the end date.
            _calendarDateIndex = Convert.ToInt32(dateIndex);
            // The calendar opens on the date currently in force for that side.
            CalendarSelectedDate = _calendarDateIndex == 0 ? _dateFrom.Date : _dateTo.Date;
            _dateSelectionCalendarView = ShowOverlay(_dateSelectionCalendarView);
        }

        /// <summary>
        /// The day chosen in the calendar becomes the start or end date; the time stays.
        /// </summary>
        private void ExecuteCloseCalendarView()
        {
            // Only the day changes; the time of day stays. Example: start 14:30 on day D, choosing
            // day E gives 14:30 on day E.
            if (_calendarDateIndex == 0)
                _dateFrom = CalendarSelectedDate.Date + _dateFrom.TimeOfDay;
            else
                _dateTo = CalendarSelectedDate.Date + _dateTo.TimeOfDay;
            ShowDateAndTime();
            // Closes the overlay after the fields have been refreshed.
            ClearOverlay();
        }

        /// <summary>
        /// An all-day appointment runs from the start of its first day to the end of its last.
        /// </summary>
        private void ExecuteAllDayEventCheckboxClicked()
        {
            // Applies the typed text first, so the widening works on the current values. Example:
            // start 14:30 on day D becomes 00:00 on D, and end 16:00 on day E becomes 23:59 on E.
            // Clearing the box changes no times.
            ApplyDateAndTimeStrings();
            if (IsAllDayEvent)
            {
                _dateFrom = _dateFrom.Date;
                _dateTo = _dateTo.Date.AddHours(23).AddMinutes(59);
                ShowDateAndTime();
            }
        }
        #endregion

        #region SAVE
        /// <summary>
        /// Saves the edits to the local appointment and queues it; a new staff member is given the
        /// appointment first, so the reassignment keeps the previous one.
        /// </summary>
        private async Task ExecuteSaveAppointment()
        {
            try
            {
                // The IsBusy check stops a second tap from saving twice while a save is still
                // running.
                if (_appointment == null || IsBusy)
                    return;
                IsBusy = true;
                // Takes text the user typed without leaving the field.
                ApplyDateAndTimeStrings();

                // The staff call runs before the entity's staff id and the update change, and only
                // when another staff member is selected; a null selection keeps the current one.
                if (SelectedAppointmentStaff != null && SelectedAppointmentStaff.GarrilixId != _appointment.GarrilixStaffId)
                {
                    await _appointmentDataService.SetAppointmentStaff(_appointment.Id, SelectedAppointmentStaff.GarrilixId);
                    _appointment.GarrilixStaffId = SelectedAppointmentStaff.GarrilixId;
                }

                _appointment.Subject = AppointmentToEdit.Subject;
                _appointment.Info = AppointmentToEdit.Info;
                _appointment.DateFrom = _dateFrom;
                _appointment.DateTo = _dateTo;
                _appointment.AllDayEvent = IsAllDayEvent;
                // A null type or state selection keeps the stored id.
                _appointment.TypeId = SelectedAppointmentType?.GarrilixId ?? _appointment.TypeId;
                _appointment.StateId = SelectedAppointmentState?.GarrilixId ?? _appointment.StateId;
                await _appointmentDataService.UpdateAppointmentAsync(_appointment);

                // IsBusy is cleared before going back. After an exception the exception is logged
                // and the screen stays open.
                IsBusy = false;
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
