/*
 * Drives the booking screen for one Wage. InitializeAsync reads the mobile settings, wage types,
 * groups, orders and the active team, builds or loads the WageModel held in WageToEdit, and then
 * selects the order, wage type and times through the same helpers that the UI commands use.
 * Choosing a wage type (ApplyWageType) decides which fields are shown, fills a new booking's
 * defaults and reruns the mandatory-field check; time changes go through SetTimeFrom and
 * SetTimeTo, which recompute the duration. Order list, calendar, team selection and text-block
 * prompt are shown in the base overlay. Saving checks GetBookingRefusal, rounds the times and
 * writes a Wage for each target staff member through CopyToWage; deleting marks the stored Wage
 * invalid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Views;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// The booking screen's loading, its command handlers and saving: one booking (Wage) of the
    /// logged-in, selected or scanned staff member, or of the selected team members.
    /// </summary>
    public partial class WagesViewModel
    {
        #region Properties
        /// <summary>
        /// These properties raise PropertyChanged on every assignment, even when the value is
        /// unchanged, unlike SetProperty in the base class.
        /// </summary>
        public bool TimeFromIsEnabled
        {
            get => _timeFromIsEnabled;
            set { _timeFromIsEnabled = value; OnPropertyChanged(); }
        }

        public bool DurationError
        {
            get => _durationError;
            set { _durationError = value; OnPropertyChanged(); }
        }

        public string DurationErrorText
        {
            get => _durationErrorText;
            set { _durationErrorText = value; OnPropertyChanged(); }
        }

        public decimal Duration
        {
            get => _duration;
            set { _duration = value; OnPropertyChanged(); }
        }

        public bool MandatoryFieldsError
        {
            get => _mandatoryFieldsError;
            set { _mandatoryFieldsError = value; OnPropertyChanged(); }
        }

        public bool IsWageTimeType
        {
            get => _isWageTimeType;
            set { _isWageTimeType = value; OnPropertyChanged(); }
        }

        public bool IsWageNumericType
        {
            get => _isWageNumericType;
            set { _isWageNumericType = value; OnPropertyChanged(); }
        }

        public bool CheckBoxBillableIsVisible
        {
            get => _checkBoxBillableIsVisible;
            set { _checkBoxBillableIsVisible = value; OnPropertyChanged(); }
        }

        public bool CheckBoxAfterEffortIsVisible
        {
            get => _checkBoxAfterEffortIsVisible;
            set { _checkBoxAfterEffortIsVisible = value; OnPropertyChanged(); }
        }

        public bool IsWageOnAppointment
        {
            get => _isWageOnAppointment;
            set { _isWageOnAppointment = value; OnPropertyChanged(); }
        }

        public string ActivOrder
        {
            get => _activOrder;
            set { _activOrder = value; OnPropertyChanged(); }
        }

        public string WageTypeButtonName
        {
            get => _wageTypeButtonName;
            set { _wageTypeButtonName = value; OnPropertyChanged(); }
        }

        public string TimeFromEntryString
        {
            get => _timeFromEntryString;
            set { _timeFromEntryString = value; OnPropertyChanged(); }
        }

        public string TimeToEntryString
        {
            get => _timeToEntryString;
            set { _timeToEntryString = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The time pickers' selection: hours and minutes as two strings, e.g. { "07", "30" }.
        /// </summary>
        public ObservableCollection<object> PickerStartTime
        {
            get => _pickerStartTime;
            set { _pickerStartTime = value; OnPropertyChanged(); }
        }

        public ObservableCollection<object> PickerEndTime
        {
            get => _pickerEndTime;
            set { _pickerEndTime = value; OnPropertyChanged(); }
        }

        public bool TimeFromPickerIsOpen
        {
            get => _timeFromPickerIsOpen;
            set { _timeFromPickerIsOpen = value; OnPropertyChanged(); }
        }

        public bool TimeToPickerIsOpen
        {
            get => _timeToPickerIsOpen;
            set { _timeToPickerIsOpen = value; OnPropertyChanged(); }
        }

        public ObservableCollection<WageTypeModel> WageTypeList
        {
            get => wageTypeList;
            set { wageTypeList = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The chosen wage type decides which fields the booking shows; a new booking takes its
        /// defaults.
        /// </summary>
        public WageTypeModel SelectedWageType
        {
            get => selectedWageType;
            set
            {
                // The setter compares references, so assigning the already selected object does
                // nothing, including no re-application of the type.
                if (selectedWageType != value)
                {
                    selectedWageType = value;
                    // A type is applied only once WageToEdit exists; InitializeAsync sets
                    // WageToEdit before it selects the type, so the selection made there does
                    // apply the type.
                    if (selectedWageType != null && WageToEdit != null)
                    {
                        ApplyWageType(selectedWageType);
                    }
                    OnPropertyChanged();
                }
            }
        }

        private string _promptDialogHeaderLabel;
        public string PromptDialogHeaderLabel
        {
            get => _promptDialogHeaderLabel;
            set { _promptDialogHeaderLabel = value; OnPropertyChanged(); }
        }

        public string PromptDialogCompletionButtonText => "Speichern";

        private string _promptDialogEntryText;
        public string PromptDialogEntryText
        {
            get => _promptDialogEntryText;
            set { _promptDialogEntryText = value; OnPropertyChanged(); }
        }
        #endregion

        #region Initialize
        /// <summary>
        /// navigationData: the WageModel to edit, or the Staff (the shown one, or an NFC badge's)
        /// for a new booking; without one the booking is the logged-in staff member's.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            // IsInitializing and IsBusy stay true for the whole load and are reset in finally,
            // including when an exception is only logged.
            IsInitializing = true;
            IsBusy = true;
            try
            {
                // Opened from a proof of performance, the order cannot be changed:
                // OrderSelectionIsVisible is false and ExecuteEditOrderButtonClickedCommand
                // returns early.
                IsNavigationFromEditProofOfPerformance = App.popWageEditing;
                OrderSelectionIsVisible = !IsNavigationFromEditProofOfPerformance;
                // Each setting is a separate awaited lookup made in sequence; BoolSetting turns
                // the stored string into a bool through StringToBoolConverter.
                settingWageTypesVisible = await Setting(SysMobileSettingEnum.WageTypeVisible);
                settingEditTime = await BoolSetting(SysMobileSettingEnum.EditTime);
                settingDisplayOrderPartialGroup = await BoolSetting(SysMobileSettingEnum.DisplayOrderPartialGroup);
                settingFieldBilling = await BoolSetting(SysMobileSettingEnum.FieldBilling);
                settingFieldDescription = await BoolSetting(SysMobileSettingEnum.FieldDescription);
                settingFieldDescriptionOrder = await BoolSetting(SysMobileSettingEnum.FieldDescriptionOrder);
                settingFieldInfo = await BoolSetting(SysMobileSettingEnum.FieldInfo);
                settingFieldInfoBilling = await BoolSetting(SysMobileSettingEnum.FieldInfoBilling);
                settingCheckBoxBillable = await BoolSetting(SysMobileSettingEnum.CheckBoxBillable);
                settingCheckBoxAfterEffort = await BoolSetting(SysMobileSettingEnum.CheckBoxAfterEffort);
                settingFieldNameDescription = await Setting(SysMobileSettingEnum.FieldNameDescription);
                settingFieldNameDescriptionOrder = await Setting(SysMobileSettingEnum.FieldNameDescriptionOrder);
                settingFieldNameInfo = await Setting(SysMobileSettingEnum.FieldNameInfo);
                settingFieldNameInfoOrder = await Setting(SysMobileSettingEnum.FieldNameInfoOrder);
                settingWageGroup1Name = await Setting(SysMobileSettingEnum.WageGroup1Name);
                settingWageGroup2Name = await Setting(SysMobileSettingEnum.WageGroup2Name);
                settingWageGroup3Name = await Setting(SysMobileSettingEnum.WageGroup3Name);
                // A missing or unparsable value leaves daysInPast at 0, so only today is
                // selectable; with "3", MinimumSelectableDate is today minus three days and
                // MaximumSelectableDate is today.
                int.TryParse(await Setting(SysMobileSettingEnum.EditAmountDaysInPast), out int daysInPast);
                MinimumSelectableDate = DateTime.Today.AddDays(-daysInPast);
                MaximumSelectableDate = DateTime.Today;
                // May be null; the new-booking code below falls back to _garrilixStaffId in that
                // case.
                LoggedInStaff = await _staffDataService.GetStaffByGarrilixIdAsync(_garrilixStaffId);

                // Comma-separated wage type ids, e.g. "4, 7" gives {"4", "7"} after trimming. A
                // null or empty setting shows every valid, visible wage type, so visibleIds is
                // only consulted when the setting has text.
                var visibleIds = (settingWageTypesVisible ?? "").Split(',').Select(i => i.Trim()).ToList();
                WageTypeList = new ObservableCollection<WageTypeModel>((await _wageTypeDataService.GetWageTypesAsync())
                    .Where(i => i.Valid && i.Visible && (string.IsNullOrEmpty(settingWageTypesVisible) || visibleIds.Contains(i.GarrilixId.ToString())))
                    .Select(i => new WageTypeModel().CopyFromEntity(i)));
                var wageGroups = await _wageGroupDataService.GetWageGroups();
                // Each list begins with the "leer" placeholder, so a Count above 1 means real
                // groups exist; ApplyWageType relies on this.
                Wage1Groups = WageGroupList(wageGroups, 1);
                Wage2Groups = WageGroupList(wageGroups, 2);
                Wage3Groups = WageGroupList(wageGroups, 3);
                AppointmentStates = new ObservableCollection<AppointmentState>(await _appointmentDataService.GetAllAppointmentStatesAsync());
                AllOrderPartialGroups = (await _orderPartialGroupDataService.GetValidOrderPartialGroups()).Select(i => _orderPartialGroupDataService.PrepareOrderPartialGroupModel(i)).ToList();
                AllOrders = new ObservableCollection<OrderModel>(await _getOrderDataService.GetAllOrdersAsync());
                SearchedOrdersText = string.Empty;
                CustomTextBlocks = new ObservableCollection<CustomTextBlock>(await _customTextBlockDataService.GetCustomTextBlocksAsync());

                // navigationData is tried as a WageModel first, then as a Staff; any other object,
                // or null, falls back to LoggedInStaff.
                var wage = navigationData as WageModel;
                if (wage == null)
                {
                    Staff staff = navigationData as Staff ?? LoggedInStaff;
                    // If no staff is known, the ids fall back to _garrilixStaffId and StaffId
                    // stays null; the start is the current time to the minute, and the group
                    // defaults are the staff member's.
                    wage = new WageModel
                    {
                        ClientId = _clientId,
                        GarrilixStaffId = staff?.GarrilixId ?? _garrilixStaffId,
                        StaffId = staff?.Id,
                        Date = DateTime.Today,
                        TimeFrom = Now(),
                        WageTypeId = await _wageTypeDataService.GetWageTypeIdDefault(staff?.GarrilixId ?? _garrilixStaffId),
                        GroupId1 = staff?.WageGroupId1Default,
                        GroupId2 = staff?.WageGroupId2Default,
                        GroupId3 = staff?.WageGroupId3Default,
                        Valid = true,
                        Visible = true,
                        IsEditable = true
                    };
                }
                else
                {
                    // The stored booking is loaded again, so the team matching in
                    // UpdateTeamMembersForSelection compares against the saved values and not the
                    // ones being edited.
                    OriginalWageToEdit = new WageModel().PrepareWageModel(await _wageDataService.GetWageById(wage.Id));
                }
                // Must be set before SelectedWageType below, because the setter applies a type
                // only when WageToEdit exists.
                WageToEdit = wage;
                // A booking of another staff member names them.
                Title = (wage.Id > 0 ? "Buchung bearbeiten" : "Neue Buchung")
                    + (wage.GarrilixStaffId == _garrilixStaffId ? "" : $" ({(await _staffDataService.GetStaffByGarrilixIdAsync(wage.GarrilixStaffId))?.Name})");
                // Delete is offered only for a stored booking (Id > 0) that is marked deletable.
                DeleteWageButtonIsVisible = wage.Id > 0 && wage.IsDeletable;
                // Only the date part is kept, so the list compares with CalendarSelectedDate.Date
                // in GetEditLock.
                ProofedDays = (await _staffDayDataService.GetStaffDaysAsync(wage.GarrilixStaffId, true, false)).Select(i => i.Date.Date).ToList();
                // A booking without a date is shown on today.
                CalendarSelectedDate = (wage.Date ?? DateTime.Today).Date;

                // An edited booking keeps its wage type; a new one takes the order's default.
                int wageTypeId = wage.WageTypeId;
                // True only while a stored booking's initial order and wage type are set; it is
                // reset right after.
                lockWageTypeChange = wage.Id > 0;
                // An unparsable active order id gives 0. The booking's own order wins over the
                // active one: a GarrilixOrderId of 512 looks for order 512 whatever
                // App.activeOrderId holds, and order stays null when no order has the id.
                int.TryParse(App.activeOrderId, out int activeOrderId);
                var order = AllOrders.FirstOrDefault(i => i.GarrilixId == (wage.GarrilixOrderId ?? activeOrderId));
                if (order != null)
                {
                    SetOrder(order);
                }
                // A stored booking always selects its own type. A new booking selects one only
                // when the current selection is not in the fresh list, e.g. still null on the
                // first open. An unknown id falls back to the first type, and an empty list gives
                // null.
                if (wage.Id > 0 || !WageTypeList.Contains(SelectedWageType))
                {
                    SelectedWageType = WageTypeList.FirstOrDefault(i => i.GarrilixId == wageTypeId) ?? WageTypeList.FirstOrDefault();
                }
                lockWageTypeChange = false;
                // Null when there is no partial group list or no group matches the booking's
                // OrderPartGroupId.
                SelectedOrderPartialGroup = OrderPartialGroups?.FirstOrDefault(i => i.GarrilixId == wage.OrderPartGroupId);

                // A lifted comparison with null is false, so a booking without an appointment
                // skips this; the cast below is therefore only reached with a value.
                if (wage.AppointmentId > 0)
                {
                    AppointmentFromWage = await _appointmentDataService.GetAppointmentByLocalIdAsync((int)wage.AppointmentId);
                    IsWageOnAppointment = AppointmentFromWage != null;
                    SelectedAppointmentState = AppointmentStates.FirstOrDefault(i => i.GarrilixId == AppointmentFromWage?.StateId);
                }

                // Both times go through the setters, so the entry texts and the duration check are
                // filled. The check runs twice, and the second run sees both times.
                SetTimeFrom(wage.TimeFrom);
                SetTimeTo(wage.TimeTo);
                if (wage.Amount != null)
                {
                    // Sets the backing field directly and notifies by hand instead of going
                    // through the AmountString property; "0.##" in German culture turns 7.5 into
                    // "7,5" and 2 into "2".
                    _amountString = wage.Amount.Value.ToString("0.##", new CultureInfo("de-DE"));
                    OnPropertyChanged(nameof(AmountString));
                }
                AmountOrderString = wage.AmountOrder?.ToString("0.##", new CultureInfo("de-DE"));

                // Runs last because LoadActiveTeam reads WageToEdit and OriginalWageToEdit.
                await LoadActiveTeam();
            }
            catch (Exception ex)
            {
                // A failure is only logged; the screen keeps whatever was set up to that point.
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
                IsInitializing = false;
            }
        }

        private async Task<string> Setting(SysMobileSettingEnum setting) => await _mobileProfileDataService.GetMobileSettingProfileSettingValue(setting);

        /// <summary>
        /// The converter receives only the value; target type, parameter and culture are passed as
        /// null, and its result is unboxed to bool.
        /// </summary>
        private async Task<bool> BoolSetting(SysMobileSettingEnum setting) => (bool)_string2boolConverter.Convert(await Setting(setting), null, null, null);

        private static ObservableCollection<WageGroup> WageGroupList(List<WageGroup> wageGroups, int groupNumber)
        {
            // Id 0 is the empty choice (see Wage1GroupIsChecked).
            var list = new List<WageGroup> { new WageGroup { Id = 0, Name = "leer" } };
            // A null list gives just the placeholder; after it come only the valid, visible groups
            // that have the requested group number.
            list.AddRange((wageGroups ?? new List<WageGroup>()).Where(i => i.GroupNumber == groupNumber && i.Valid && i.Visible));
            return new ObservableCollection<WageGroup>(list);
        }

        /// <summary>
        /// The active team (property active_team_garrilix_Id). Its leader books for the selected
        /// members when the booking is his own.
        /// </summary>
        private async Task LoadActiveTeam()
        {
            // An empty TeamModel (GarrilixId 0) stands for "no active team", so the assignments
            // after the if also run without a team.
            ActiveTeam = new TeamModel();
            // A missing, unparsable or zero team id keeps the empty team.
            if (int.TryParse(App.activeTeamGarrilixId, out int teamGarrilixId) && teamGarrilixId != 0)
            {
                var team = await _teamDataService.GetTeamByGarrilixId(teamGarrilixId);
                if (team != null)
                {
                    var assigns = await _teamDataService.GetTeamAssignByGarrilixTeamId(teamGarrilixId);
                    // The members are the staff records for the assigned staff ids, sorted by name
                    // for the selection list.
                    var staffs = await _staffDataService.GetMultipleStaffsById(assigns.Select(i => i.GarrilixStaffId).ToList());
                    ActiveTeam = new TeamModel
                    {
                        Id = team.Id,
                        GarrilixId = team.GarrilixId,
                        ClientId = team.ClientId,
                        Name = team.Name,
                        TeamleaderStaffId = team.GarrilixTeamLeaderStaffId,
                        TeamMembers = new ObservableCollection<StaffModel>(staffs.OrderBy(i => i.Name).Select(i => new StaffModel { Id = i.Id, GarrilixId = i.GarrilixId, ClientId = i.ClientId, Number = i.Number, Name = i.Name }))
                    };
                }
            }
            ActiveTeamTeamMembersCount = ActiveTeam.TeamMembers.Count;
            TeamTitle = ActiveTeam.Name;
            // Team booking is only possible when a team is active, the logged-in staff member
            // leads it, and the booking belongs to them; e.g. the leader editing another member's
            // booking gets no team selection.
            TeamLeaderIsSelected = ActiveTeam.GarrilixId != 0 && ActiveTeam.TeamleaderStaffId == _garrilixStaffId && WageToEdit.GarrilixStaffId == _garrilixStaffId;
            TeamMembersIsVisible = TeamLeaderIsSelected && ActiveTeam.TeamMembers.Count > 0;
            if (TeamMembersIsVisible)
            {
                await UpdateTeamMembersForSelection();
            }
        }
        #endregion

        #region Load
        /// <summary>
        /// The other bookings of the staff member on the selected day; the last one can be
        /// continued.
        /// </summary>
        private async Task LoadWages()
        {
            try
            {
                // Nothing can be loaded before InitializeAsync has set WageToEdit.
                if (WageToEdit == null)
                {
                    return;
                }
                var wages = await _wageDataService.GetWagesByDateAsync(CalendarSelectedDate, new List<int> { WageToEdit.GarrilixStaffId });
                // Excludes the booking being edited and sorts by start, so LastOrDefault is the
                // latest start; bookings without a start sort first.
                ExistingWagesForSelectedDate = new ObservableCollection<Wage>(wages.Where(i => i.Id != WageToEdit.Id).OrderBy(i => i.TimeFrom));
                LastBooking = ExistingWagesForSelectedDate.LastOrDefault();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// The team members to choose from on the selected day: for a new booking all of them, for
        /// an edited one its staff member and those with the same booking (same order, wage type
        /// and start).
        /// </summary>
        private async Task UpdateTeamMembersForSelection()
        {
            try
            {
                // Loads the bookings of all team members for the selected day in a single query.
                var wages = await _wageDataService.GetWagesByDateAsync(CalendarSelectedDate, ActiveTeam.TeamMembers.Select(i => i.GarrilixId).ToList());
                // Bookings with neither an end time nor an end date.
                wagesWithoutEnd = wages.Where(i => i.TimeTo == null && i.TimeToDate == null).ToList();
                // For an edited booking, a member's booking counts as part of the same team
                // booking when it has the original's order, wage type and start; the original
                // itself is excluded. Example: an original at order 3, type 5, 07:30 matches
                // another member's 3, 5, 07:30, but not one at 08:00. For a new booking the list
                // is empty.
                sameTeamWages = OriginalWageToEdit == null ? new List<Wage>() : wages
                    .Where(i => i.Id != OriginalWageToEdit.Id && i.GarrilixOrderId == OriginalWageToEdit.GarrilixOrderId
                        && i.WageTypeId == OriginalWageToEdit.WageTypeId && i.TimeFrom == OriginalWageToEdit.TimeFrom)
                    .ToList();
                foreach (var member in ActiveTeam.TeamMembers)
                {
                    // A new booking preselects every member; an edited one preselects its own
                    // staff member and the members with a matching booking.
                    member.IsSelectedForTeamBooking = OriginalWageToEdit == null || member.GarrilixId == WageToEdit.GarrilixStaffId
                        || sameTeamWages.Any(i => i.GarrilixStaffId == member.GarrilixId);
                }
                // The saved list is the full list, and the bound collection is the view that the
                // search filters. Both hold the same StaffModel objects, so ticking a member in a
                // filtered list also changes the saved list.
                TeamMembersForSelectionSave = ActiveTeam.TeamMembers.ToList();
                TeamMembersForSelection = new ObservableCollection<StaffModel>(TeamMembersForSelectionSave);
                // Updates the select-all and select-none buttons for the preselection.
                ExecuteTeamMemberCheckboxClickedCommand();
                SelectedTeamMembersForBooking = new ObservableCollection<StaffModel>(TeamMembersForSelectionSave.Where(i => i.IsSelectedForTeamBooking));
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        private void SetSelectedTeamMembersDescriptionLabel()
        {
            // e.g. "2 von 5 ausgewählt" when two of five members are selected; a missing list
            // counts as 0.
            SelectedTeamMembersDescriptionLabel = $"{SelectedTeamMembersForBooking?.Count ?? 0} von {ActiveTeam?.TeamMembers.Count ?? 0} ausgewählt";
        }

        private void setSelectDateButtonName()
        {
            // German short weekday followed by dd.MM.yyyy.
            SelectDateButtonName = CalendarSelectedDate.ToString("ddd dd.MM.yyyy", new CultureInfo("de-DE"));
            // Clears the typed date text and notifies SelectDateString, so bindings read it again
            // after the date changed.
            _selectDateString = null;
            OnPropertyChanged(nameof(SelectDateString));
        }
        #endregion

        #region Wage type, order, groups
        private void ApplyWageType(WageTypeModel wageType)
        {
            WageToEdit.WageTypeId = wageType.GarrilixId;
            WageToEdit.Kind = wageType.Kind;
            WageTypeButtonName = wageType.Name;
            // Kind 0 is a time booking and a positive Kind a numeric booking with an amount; a
            // negative Kind sets neither flag.
            IsWageTimeType = wageType.Kind == 0;
            IsWageNumericType = wageType.Kind > 0;
            // A field or checkbox is shown only when both the mobile setting and the wage type
            // allow it.
            FieldDescriptionIsVisible = settingFieldDescription && wageType.DisplayDescription;
            FieldInfoIsVisible = settingFieldInfo && wageType.DisplayInfo;
            FieldDescriptionOrderIsVisible = settingFieldDescriptionOrder && wageType.DisplayDescriptionOrder;
            FieldInfoBillingIsVisible = settingFieldInfoBilling && wageType.DisplayInfoOrder;
            CheckBoxBillableIsVisible = settingCheckBoxBillable && wageType.DisplayBilling;
            CheckBoxAfterEffortIsVisible = settingCheckBoxAfterEffort && wageType.DisplayAfterEffort;

            // A new booking takes the wage type's defaults (as a booking started on the dashboard).
            if (WageToEdit.Id == 0)
            {
                // Text and flag defaults replace the current values even when they are null. A
                // null group default keeps the group already on the booking, e.g. the staff
                // member's default.
                WageToEdit.AfterEffort = wageType.DefaultAfterEffort;
                WageToEdit.Billable = wageType.DefaultBilling;
                WageToEdit.Description = wageType.DefaultDescription;
                WageToEdit.Info = wageType.DefaultInfo;
                WageToEdit.DescriptionOrder = wageType.DefaultDescriptionOrder;
                WageToEdit.InfoOrder = wageType.DefaultInfoOrder;
                WageToEdit.GroupId1 = wageType.DefaultGroup1Id ?? WageToEdit.GroupId1;
                WageToEdit.GroupId2 = wageType.DefaultGroup2Id ?? WageToEdit.GroupId2;
                WageToEdit.GroupId3 = wageType.DefaultGroup3Id ?? WageToEdit.GroupId3;
                // WageToEdit's properties were changed directly, so the whole object is announced
                // once.
                OnPropertyChanged(nameof(WageToEdit));
            }
            if (!IsWageTimeType)
            {
                // A numeric booking has no end time; SetTimeTo also reruns CheckDuration, which
                // resets the duration for non-time types.
                SetTimeTo(null);
            }
            // Count > 1 because the first entry is the placeholder; a group picker is shown only
            // when the type wants it and real groups exist.
            IsWageGroup1Display = wageType.DisplayGroup1 && Wage1Groups.Count > 1;
            IsWageGroup2Display = wageType.DisplayGroup2 && Wage2Groups.Count > 1;
            IsWageGroup3Display = wageType.DisplayGroup3 && Wage3Groups.Count > 1;
            // Falls back to the placeholder when the booking's group id is null or not in the
            // list.
            SelectedWage1Group = Wage1Groups.FirstOrDefault(i => i.GarrilixId == WageToEdit.GroupId1) ?? Wage1Groups.FirstOrDefault();
            SelectedWage2Group = Wage2Groups.FirstOrDefault(i => i.GarrilixId == WageToEdit.GroupId2) ?? Wage2Groups.FirstOrDefault();
            SelectedWage3Group = Wage3Groups.FirstOrDefault(i => i.GarrilixId == WageToEdit.GroupId3) ?? Wage3Groups.FirstOrDefault();
            // Visibility and defaults have just changed, so the mandatory fields are checked
            // again.
            ExecutePossiblyMandatoryFieldsChangedCommand();
        }

        private void SetOrder(OrderModel order)
        {
            SelectedOrderListItem = order;
            SelectedOrderModel = order;
            // Trim removes the spaces left over when the outer parts are empty.
            ActivOrder = $"{order.DocumentNumber} {order.Name1} {order.Subject}".Trim();
        }

        /// <summary>
        /// The mandatory fields of the wage type: texts, the shown wage groups and the order
        /// section.
        /// </summary>
        private void ExecutePossiblyMandatoryFieldsChangedCommand()
        {
            var type = SelectedWageType;
            var wage = WageToEdit;
            // False while no type or booking exists. A group counts as missing only when its
            // picker is shown and the placeholder (Id 0) is selected; the partial group counts as
            // missing only when its section is visible and its button shows no name.
            MandatoryFieldsError = type != null && wage != null && (
                (type.ObligatoryDescription && string.IsNullOrWhiteSpace(wage.Description))
                || (type.ObligatoryInfo && string.IsNullOrWhiteSpace(wage.Info))
                || (type.ObligatoryDescriptionOrder && string.IsNullOrWhiteSpace(wage.DescriptionOrder))
                || (type.ObligatoryInfoOrder && string.IsNullOrWhiteSpace(wage.InfoOrder))
                || (type.ObligatoryGroup1 && IsWageGroup1Display && SelectedWage1Group.Id == 0)
                || (type.ObligatoryGroup2 && IsWageGroup2Display && SelectedWage2Group.Id == 0)
                || (type.ObligatoryGroup3 && IsWageGroup3Display && SelectedWage3Group.Id == 0)
                || (type.ObligatoryOrderPartialGroup && OrderPartialGroupIsVisible && string.IsNullOrEmpty(OrderPartialGroupButtonName)));
        }

        /// <summary>
        /// The picker buttons and close commands only toggle the open flags; nothing else changes
        /// here.
        /// </summary>
        private void ExecuteWageTypeButtonClicked() => WageTypePickerIsOpen = true;

        private void ExecuteWageTypePickerClosedCommand() => WageTypePickerIsOpen = false;

        private void ExecuteWageGroup1ButtonClicked() => WageGroup1PickerIsOpen = true;

        private void ExecuteWageGroup1PickerClosedCommand() => WageGroup1PickerIsOpen = false;

        private void ExecuteWageGroup2ButtonClicked() => WageGroup2PickerIsOpen = true;

        private void ExecuteWageGroup2PickerClosedCommand() => WageGroup2PickerIsOpen = false;

        private void ExecuteWageGroup3ButtonClicked() => WageGroup3PickerIsOpen = true;

        private void ExecuteWageGroup3PickerClosedCommand() => WageGroup3PickerIsOpen = false;

        private void ExecuteAppointmentStateButtonClicked() => AppointmentStatePickerIsOpen = true;

        private void ExecuteOrderPartialGroupButtonClicked() => OrderPartialGroupPickerIsOpen = true;

        /// <summary>
        /// Opens the order list; a booking edited from a proof of performance keeps its order.
        /// </summary>
        private async Task ExecuteEditOrderButtonClickedCommand()
        {
            // Returns without opening when the order is locked, i.e. when the screen came from a
            // proof of performance.
            if (!OrderSelectionIsVisible)
            {
                return;
            }
            // Clears the previous search text before the list opens.
            SearchedOrdersText = string.Empty;
            // The view is created on the first open and kept in ordersViewWages for later opens.
            ordersViewWages = ShowOverlay(ordersViewWages);
        }

        private void ExecuteSetOrderButtonClicked(object e)
        {
            // Accepts the list's ItemTapped arguments or an OrderModel directly; anything else is
            // ignored and the list stays open.
            var order = (e as Syncfusion.ListView.XForms.ItemTappedEventArgs)?.ItemData as OrderModel ?? e as OrderModel;
            if (order != null)
            {
                SetOrder(order);
                ClearOverlay();
            }
        }

        private void SearchOrdersCommandExecute()
        {
            string text = SearchedOrdersText?.Trim() ?? string.Empty;
            // Case-insensitive substring search over number, name and subject; empty text matches
            // every order because IndexOf("") is 0. Favourites come first, then orders by document
            // number.
            Orders = new ObservableCollection<OrderModel>(AllOrders
                .Where(i => $"{i.DocumentNumber} {i.Name1} {i.Subject}".IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(i => i.IsFavorite).ThenBy(i => i.DocumentNumber));
        }

        /// <summary>
        /// Favourites come first in the order list; the server gets them with the staff local
        /// settings at the next sync.
        /// </summary>
        private async Task ExecuteChangeOrderFavoriteStatusClicked(object e)
        {
            try
            {
                if (e is OrderModel order)
                {
                    // The model flips first, so the list shows the change even when no stored
                    // order is found.
                    order.IsFavorite = !order.IsFavorite;
                    var orderEntity = await _getOrderDataService.GetOrderByGarrilixIdAsync(order.GarrilixId);
                    if (orderEntity != null)
                    {
                        orderEntity.IsFavorite = order.IsFavorite;
                        // Only the local database entry is written here.
                        await _dbService.UpdateDbEntry(orderEntity);
                    }
                    // Rebuilds the list so the order moves to its new place in the favourite-first
                    // sort.
                    SearchOrdersCommandExecute();
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
        #endregion

        #region Date and times
        /// <summary>
        /// Seconds are dropped: 14:37:52 becomes 14:37.
        /// </summary>
        private static TimeSpan Now() => new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);

        private static ObservableCollection<object> ToPickerTime(TimeSpan? time)
        {
            var value = time ?? Now();
            // A missing time opens the picker on the current time; 7:05 becomes { "07", "05" }.
            return new ObservableCollection<object> { value.Hours.ToString("00"), value.Minutes.ToString("00") };
        }

        private static TimeSpan? FromPickerTime(ObservableCollection<object> value)
        {
            // Needs exactly two strings that parse as integers; otherwise the result is null and
            // the caller keeps the previous time.
            if (value?.Count == 2 && int.TryParse(value[0] as string, out int hours) && int.TryParse(value[1] as string, out int minutes))
            {
                return new TimeSpan(hours, minutes, 0);
            }
            return null;
        }

        private void SetTimeFrom(TimeSpan? time)
        {
            // The booking is written first so that CheckDuration sees the new value; hh\:mm gives
            // e.g. "07:30", and null clears the entry.
            WageToEdit.TimeFrom = time;
            TimeFromEntryString = time?.ToString(@"hh\:mm");
            CheckDuration();
        }

        private void SetTimeTo(TimeSpan? time)
        {
            WageToEdit.TimeTo = time;
            // Clears TimeToDate so that only TimeTo describes the end; CopyToWage derives the date
            // form again when saving.
            WageToEdit.TimeToDate = null;
            TimeToEntryString = time?.ToString(@"hh\:mm");
            CheckDuration();
        }

        /// <summary>
        /// The duration of a time booking in hours; an end that is not after the start is an
        /// error.
        /// </summary>
        private void CheckDuration()
        {
            // A non-time booking has no duration, no error and 0 hours.
            if (!IsWageTimeType)
            {
                DurationError = false;
                Duration = 0;
                return;
            }
            var from = WageToEdit.TimeFrom;
            var to = WageToEdit.TimeTo;
            // An end equal to the start is an error as well, e.g. 08:00 to 08:00. A missing time
            // on either side gives 0 hours without an error.
            DurationError = from != null && to != null && to <= from;
            DurationErrorText = DurationError ? "Die Bis-Zeit muss nach der Von-Zeit liegen." : string.Empty;
            // 07:30 to 12:15 gives 4.75 hours; 07:30 to 12:10 gives 4.666… rounded to 4.67.
            Duration = from != null && to != null && !DurationError ? Math.Round((decimal)(to.Value - from.Value).TotalHours, 2) : 0;
        }

        private void ExecuteTimeFromButtonClicked()
        {
            // Opens only when the start is editable and the EditTime setting allows editing times;
            // the picker starts on the current start or on now.
            if (TimeFromIsEnabled && settingEditTime)
            {
                PickerStartTime = ToPickerTime(WageToEdit.TimeFrom);
                TimeFromPickerIsOpen = true;
            }
        }

        private void ExecuteTimeToButtonClicked()
        {
            // The end picker depends on the setting only, not on TimeFromIsEnabled.
            if (settingEditTime)
            {
                PickerEndTime = ToPickerTime(WageToEdit.TimeTo);
                TimeToPickerIsOpen = true;
            }
        }

        private void ExecuteSetStartTimeNowButtonClicked(object e)
        {
            // A start that cannot be edited is left as it is.
            if (TimeFromIsEnabled)
            {
                SetTimeFrom(Now());
            }
        }

        private void ExecuteSetEndTimeNowButtonClicked(object e) => SetTimeTo(Now());

        private void ExecuteSetEndTimeEmptyButtonClicked() => SetTimeTo(null);

        private void ExecuteTimeFromPickerChangedCommand()
        {
            // Changes are taken only while the picker is open, so setting PickerStartTime before
            // opening, as ExecuteTimeFromButtonClicked does, writes no time.
            if (TimeFromPickerIsOpen && FromPickerTime(PickerStartTime) is TimeSpan time)
            {
                SetTimeFrom(time);
            }
        }

        private void ExecuteTimeToPickerChangedCommand()
        {
            if (TimeToPickerIsOpen && FromPickerTime(PickerEndTime) is TimeSpan time)
            {
                SetTimeTo(time);
            }
        }

        private void ExecuteTimeFromPickerClosedCommand() => TimeFromPickerIsOpen = false;

        private void ExecuteTimeToPickerClosedCommand() => TimeToPickerIsOpen = false;

        private static bool TryParseTime(string text, out TimeSpan time)
        {
            // Accepts forms such as "7:30", "07:30" and "0730", and the result must be under one
            // day; other text fails.
            return TimeSpan.TryParseExact(text?.Trim() ?? "", new[] { @"h\:mm", @"hh\:mm", "hhmm" }, CultureInfo.InvariantCulture, out time) && time < TimeSpan.FromDays(1);
        }

        /// <summary>
        /// A typed start time ("07:30"); anything else shows the previous one again.
        /// </summary>
        private void ExecuteTimeFromEditorUnfocusedCommand()
        {
            // Falls back to the current start when typing is not allowed or the text does not
            // parse; SetTimeFrom rewrites the entry, so text such as "abc" is replaced by the old
            // start.
            SetTimeFrom(TimeFromIsEnabled && TryParseTime(TimeFromEntryString, out TimeSpan time) ? time : WageToEdit.TimeFrom);
        }

        /// <summary>
        /// A typed end time; an empty entry leaves the booking open.
        /// </summary>
        private void ExecuteTimeToEditorUnfocusedCommand()
        {
            // Empty or whitespace text removes the end; unparsable text restores the previous end.
            if (string.IsNullOrWhiteSpace(TimeToEntryString))
            {
                SetTimeTo(null);
            }
            else
            {
                SetTimeTo(TryParseTime(TimeToEntryString, out TimeSpan time) ? time : WageToEdit.TimeTo);
            }
        }

        /// <summary>
        /// A typed date (dd.MM.yyyy) becomes the booking date.
        /// </summary>
        private void ExecuteDateEditorUnfocusedCommand()
        {
            // Accepts day and month with or without leading zeros. On failure the calendar date
            // stays, and the button text and the typed text are refreshed either way.
            if (DateTime.TryParseExact(_selectDateString?.Trim(), new[] { "dd.MM.yyyy", "d.M.yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                CalendarSelectedDate = date;
            }
            setSelectDateButtonName();
        }

        private void ExecuteAmountOrderEditorUnfocusedCommand()
        {
            if (WageToEdit == null)
            {
                return;
            }
            // A dot is turned into a comma and parsed with a comma as the decimal separator, so
            // "1.5" and "1,5" give the same value. The amount is raised to at least
            // settingMinAmountOrder, e.g. 0,2 with a minimum of 0,5 becomes 0,5; text that does
            // not parse clears the amount.
            if (decimal.TryParse((AmountOrderString ?? "").Replace('.', ','), NumberStyles.Any, new NumberFormatInfo { NumberDecimalSeparator = "," }, out decimal amountOrder))
            {
                WageToEdit.AmountOrder = Math.Max(amountOrder, settingMinAmountOrder);
            }
            else
            {
                WageToEdit.AmountOrder = null;
            }
            // Shows the stored value again in normal form, e.g. "1.50" becomes "1,5".
            AmountOrderString = WageToEdit.AmountOrder?.ToString("0.##", new CultureInfo("de-DE"));
        }

        private void OpenCalendarButtonClicked()
        {
            // True only while the calendar view is being assigned and shown.
            CalendarIsOpening = true;
            dateSelectionCalendarView = ShowOverlay(dateSelectionCalendarView);
            CalendarIsOpening = false;
        }

        private void ExecuteCalendarSelectTodayClicked()
        {
            // Choosing today also closes the calendar.
            CalendarSelectedDate = DateTime.Today;
            ClearOverlay();
        }

        private void ExecuteCloseCalendarView() => ClearOverlay();
        #endregion

        #region Team members
        private async Task ExecuteEditTeamForBookingButtonClicked()
        {
            SearchedTeamMembersText = string.Empty;
            // The selection view is created on the first open and reused afterwards.
            teamSelectionView = ShowOverlay(teamSelectionView);
        }

        private void ExecuteTeamMemberListSelectionChangedCommand() => ExecuteTeamMemberCheckboxClickedCommand();

        private void ExecuteTeamMemberCheckboxClickedCommand()
        {
            // Counts over the full saved list, not the filtered one: 3 of 5 selected enables both
            // buttons, 5 of 5 disables select-all, and 0 disables select-none.
            int selected = TeamMembersForSelectionSave?.Count(i => i.IsSelectedForTeamBooking) ?? 0;
            SelectAllTeamMembersButtonIsEnabled = selected < (TeamMembersForSelectionSave?.Count ?? 0);
            SelectNoTeamMembersButtonIsEnabled = selected > 0;
            SetTeamMembersButtonText = "Übernehmen";
        }

        private void ExecuteSelectAllTeamMembersButtonClicked() => SelectTeamMembers(true);

        private void ExecuteSelectNoTeamMembersButtonClicked() => SelectTeamMembers(false);

        private void SelectTeamMembers(bool selected)
        {
            // Changes only the members visible under the current search; hidden members keep their
            // state, and the buttons are then recomputed from the full list.
            foreach (var member in TeamMembersForSelection)
            {
                member.IsSelectedForTeamBooking = selected;
            }
            ExecuteTeamMemberCheckboxClickedCommand();
        }

        private void ExecuteSetTeamMembersButtonClicked()
        {
            // Taken from the full list, so members hidden by the current search are included.
            SelectedTeamMembersForBooking = new ObservableCollection<StaffModel>(TeamMembersForSelectionSave.Where(i => i.IsSelectedForTeamBooking));
            ClearOverlay();
        }

        private void ExecuteSearchTeamMembers()
        {
            string text = SearchedTeamMembersText?.Trim() ?? string.Empty;
            // Case-insensitive search over number and name; empty text shows every member.
            TeamMembersForSelection = new ObservableCollection<StaffModel>((TeamMembersForSelectionSave ?? new List<StaffModel>())
                .Where(i => $"{i.Number} {i.Name}".IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }
        #endregion

        #region Text blocks
        /// <summary>
        /// Reads a string property of WageToEdit by name through reflection, e.g. "Description"; an
        /// unknown name or a non-string property gives null.
        /// </summary>
        private string GetFieldText(string target) => typeof(WageModel).GetProperty(target)?.GetValue(WageToEdit) as string;

        /// <summary>
        /// Adds a stored text block to the field it was saved from (or the field of the button).
        /// </summary>
        private async Task ExecuteGetTextBlockButtonClicked(object e)
        {
            string target = e as string;
            // Without a target every stored block is offered; with one, only the blocks for that
            // field.
            var textBlocks = CustomTextBlocks.Where(i => target == null || i.Target == target).ToList();
            if (textBlocks.Count == 0)
            {
                await _dialogService.ShowAlertAsync("Keine Textblöcke gespeichert.", "Textblöcke", "OK");
                return;
            }
            string choice = await _dialogService.ShowChoiceDialog("Textblock wählen", ChoiceDialogCancelButton, null, textBlocks.Select(i => i.Name).ToArray());
            // The chosen name is matched back to a block; cancel or an unknown answer matches
            // nothing, and with duplicate names the first block wins.
            var textBlock = textBlocks.FirstOrDefault(i => i.Name == choice);
            if (textBlock != null)
            {
                string text = GetFieldText(textBlock.Target);
                // The text goes into the field stored with the block; an empty field receives the
                // block's text, otherwise it is appended on a new line.
                typeof(WageModel).GetProperty(textBlock.Target)?.SetValue(WageToEdit, string.IsNullOrEmpty(text) ? textBlock.Text : text + Environment.NewLine + textBlock.Text);
                OnPropertyChanged(nameof(WageToEdit));
                ExecutePossiblyMandatoryFieldsChangedCommand();
            }
        }

        /// <summary>
        /// Keeps the field's text for a new text block and asks for its name.
        /// </summary>
        private async Task ExecuteAddTextBlockButtonClicked(object e)
        {
            textBlockTarget = e as string;
            // Target and text are kept in fields because saving happens later, in
            // ExecutePromptDialogCompletionButtonClicked, after the name has been entered.
            textBlockText = GetFieldText(textBlockTarget);
            if (string.IsNullOrWhiteSpace(textBlockText))
            {
                await _dialogService.ShowAlertAsync("Kein Text zum Speichern vorhanden.", "Textblöcke", "OK");
                return;
            }
            PromptDialogHeaderLabel = "Name des Textblocks";
            PromptDialogEntryText = string.Empty;
            // A new PromptDialog is created on each call and not kept.
            ShowOverlay<PromptDialog>(null);
        }

        private async Task ExecutePromptDialogCompletionButtonClicked()
        {
            // Without a name nothing is saved and the dialog stays open.
            if (string.IsNullOrWhiteSpace(PromptDialogEntryText))
            {
                return;
            }
            var textBlock = new CustomTextBlock
            {
                Name = PromptDialogEntryText.Trim(),
                Text = textBlockText,
                Target = textBlockTarget,
                Valid = true,
                Visible = true,
                Created = DateTime.Now,
                CreateUserId = _garrilixStaffId
            };
            // The block is added to the in-memory list only when the insert returns a positive
            // result; the overlay closes either way.
            if (await _customTextBlockDataService.InsertCustomTextBlockAsync(textBlock) > 0)
            {
                CustomTextBlocks.Add(textBlock);
            }
            ClearOverlay();
        }
        #endregion

        #region Save, delete, continue
        /// <summary>
        /// Why the booking may not be changed: a proofed amount, a day outside the days that may be
        /// edited, a proofed staff day or a completed order; null when it may.
        /// </summary>
        private string GetEditLock()
        {
            // The checks run in order and the first reason found is returned.
            if (WageToEdit.AmountProofed > 0)
            {
                return "Die Buchung ist bereits geprüft und kann nicht mehr verändert werden.";
            }
            // With a days-in-past setting of 2, a date three days back is refused, and so is any
            // future date.
            if (CalendarSelectedDate.Date < MinimumSelectableDate || CalendarSelectedDate.Date > MaximumSelectableDate)
            {
                return $"Buchungen sind nur vom {MinimumSelectableDate:dd.MM.yyyy} bis {MaximumSelectableDate:dd.MM.yyyy} möglich.";
            }
            if (ProofedDays?.Contains(CalendarSelectedDate.Date) == true)
            {
                return $"Der {CalendarSelectedDate:dd.MM.yyyy} ist bereits geprüft, Buchungen sind nicht mehr möglich.";
            }
            // Completed and cancelled orders both lock the booking.
            if (SelectedOrderModel != null && (SelectedOrderModel.State == (int)OrderState.Completed || SelectedOrderModel.State == (int)OrderState.Canceled))
            {
                return $"Auftrag {SelectedOrderModel.DocumentNumber} ist bereits abgeschlossen und kann nicht mehr verändert werden";
            }
            return null;
        }

        private string GetBookingRefusal()
        {
            // The order of the checks decides which message is shown: order, wage type, edit lock,
            // start, duration, amount, then mandatory fields.
            if (SelectedOrderModel == null)
            {
                return "Bitte einen Auftrag wählen.";
            }
            // A wage type with GarrilixId 0 counts as none chosen.
            if (SelectedWageType == null || SelectedWageType.GarrilixId == 0)
            {
                return "Bitte eine Tätigkeit wählen.";
            }
            string editLock = GetEditLock();
            if (editLock != null)
            {
                return editLock;
            }
            if (IsWageTimeType && WageToEdit.TimeFrom == null)
            {
                return "Bitte die Von-Zeit angeben.";
            }
            if (DurationError)
            {
                return DurationErrorText;
            }
            // !(Amount > 0) also refuses a null amount, because a lifted comparison with null is
            // false.
            if (IsWageNumericType && !(WageToEdit.Amount > 0))
            {
                return "Anzahl darf nicht leer und muss größer als 0 sein.";
            }
            // The mandatory fields are recomputed here, since texts may have changed without the
            // check running.
            ExecutePossiblyMandatoryFieldsChangedCommand();
            return MandatoryFieldsError ? "Bitte alle Pflichtfelder ausfüllen." : null;
        }

        /// <summary>
        /// Saves the booking (a Wage, queued as InsertWage/UpdateWage), in team mode one for each
        /// selected member. The times are rounded as the settings say.
        /// </summary>
        private async Task ExecuteOnBookingCommand(object e)
        {
            // A second tap while a save is running is ignored.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                string refusal = GetBookingRefusal();
                if (refusal != null)
                {
                    await _dialogService.ShowAlertAsync(refusal, "Buchung", "OK");
                    return;
                }

                // The calendar date without its time part becomes the booking date.
                WageToEdit.Date = CalendarSelectedDate.Date;
                if (IsWageTimeType)
                {
                    // CheckRounding returns a DateTime whose time of day replaces the start; the
                    // rounded start is applied only when the start may be edited.
                    var roundedFrom = TimeRounding.CheckRounding(WageToEdit.TimeFrom, RoundingOrigin.TimeFrom, _logService);
                    if (roundedFrom != null && TimeFromIsEnabled)
                    {
                        WageToEdit.TimeFrom = roundedFrom.Value.TimeOfDay;
                    }
                    // An open end stays open; the end is rounded with the start passed along.
                    var roundedTo = WageToEdit.TimeTo == null ? null : TimeRounding.CheckRounding(WageToEdit.TimeTo, RoundingOrigin.TimeTo, _logService, WageToEdit.TimeFrom);
                    if (roundedTo != null)
                    {
                        WageToEdit.TimeTo = roundedTo.Value.TimeOfDay;
                    }
                }

                // In team mode the booking is written for each selected member; with no member
                // selected, or outside team mode, only for the booking's own staff member.
                var staffIds = TeamMembersIsVisible && SelectedTeamMembersForBooking?.Count > 0
                    ? SelectedTeamMembersForBooking.Select(i => i.GarrilixId).ToList()
                    : new List<int> { WageToEdit.GarrilixStaffId };
                foreach (int garrilixStaffId in staffIds)
                {
                    // The booking's own staff member updates the stored booking when it exists.
                    // Other members update their matching booking from sameTeamWages or get a new
                    // Wage. Example: the leader edits their booking, member B with a matching
                    // booking is updated, and member C without one gets a new booking.
                    Wage wage = garrilixStaffId == WageToEdit.GarrilixStaffId && WageToEdit.Id > 0
                        ? await _wageDataService.GetWageById(WageToEdit.Id)
                        : sameTeamWages?.FirstOrDefault(i => i.GarrilixStaffId == garrilixStaffId);
                    bool isNew = wage == null;
                    wage = wage ?? new Wage { ClientId = _clientId, Created = DateTime.Now, CreateUserId = _garrilixStaffId, Valid = true, Visible = true };
                    wage.GarrilixStaffId = garrilixStaffId;
                    // StaffId is looked up for each member; an unknown staff id gives null.
                    wage.StaffId = (await _staffDataService.GetStaffByGarrilixIdAsync(garrilixStaffId))?.Id;
                    CopyToWage(wage, isNew);
                    if (isNew)
                    {
                        await _wageDataService.InsertWageAsync(wage);
                    }
                    else
                    {
                        await _wageDataService.UpdateWageAsync(wage);
                    }
                }

                // The appointment state is written only for a booking on an appointment with a
                // state whose GarrilixId is above 0.
                if (IsWageOnAppointment && AppointmentFromWage != null && SelectedAppointmentState?.GarrilixId > 0)
                {
                    await _appointmentDataService.SetAppointmentState(AppointmentFromWage.Id, SelectedAppointmentState.GarrilixId);
                }
                // The order is recorded as recent for the booking's staff member only, not for
                // each team member.
                await _orderDataService.UpdateRecentOrders(WageToEdit.GarrilixStaffId, SelectedOrderModel.GarrilixId, "Wage");
                App.mainViewLoadWages = true;
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                // On failure the error is logged, the screen stays open, and IsBusy is reset in
                // finally.
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The edited values onto a stored booking; a start that can't be edited (team members
        /// with different starts) stays as it is.
        /// </summary>
        private void CopyToWage(Wage wage, bool isNew)
        {
            var order = SelectedOrderModel;
            wage.Date = WageToEdit.Date;
            wage.WageTypeId = SelectedWageType.GarrilixId;
            wage.Kind = SelectedWageType.Kind;
            wage.OrderId = order.Id;
            wage.GarrilixOrderId = order.GarrilixId;
            wage.OrderName = order.Name1;
            wage.OrderNumber = order.DocumentNumber;
            wage.OrderSubject = order.Subject;
            // A new booking takes the start; an existing one only when the start is editable, so a
            // team member's own start is kept.
            if (isNew || TimeFromIsEnabled)
            {
                wage.TimeFrom = WageToEdit.TimeFrom;
            }
            wage.TimeTo = WageToEdit.TimeTo;
            // The date-time forms join the booking date and the times, e.g. the date plus 07:30;
            // wage.Date was set just above from WageToEdit.Date, which ExecuteOnBookingCommand
            // fills first.
            wage.TimeFromDate = wage.TimeFrom == null ? (DateTime?)null : wage.Date.Value.Date + wage.TimeFrom.Value;
            wage.TimeToDate = wage.TimeTo == null ? (DateTime?)null : wage.Date.Value.Date + wage.TimeTo.Value;
            // A time booking stores the hours between its own start and end, rounded to two
            // decimals (07:30 to 12:10 gives 4.67); an open end gives null. A numeric booking
            // stores the entered amount.
            wage.Amount = !IsWageTimeType ? WageToEdit.Amount
                : wage.TimeFrom != null && wage.TimeTo != null ? Math.Round((decimal)(wage.TimeTo.Value - wage.TimeFrom.Value).TotalHours, 2) : (decimal?)null;
            // With settingSetAmountOrderToDuration, a time booking's order amount equals its
            // duration; otherwise the entered order amount is stored.
            wage.AmountOrder = settingSetAmountOrderToDuration && IsWageTimeType ? wage.Amount : WageToEdit.AmountOrder;
            wage.Description = WageToEdit.Description;
            wage.Info = WageToEdit.Info;
            wage.DescriptionOrder = WageToEdit.DescriptionOrder;
            wage.InfoOrder = WageToEdit.InfoOrder;
            wage.Billable = WageToEdit.Billable;
            wage.AfterEffort = WageToEdit.AfterEffort;
            // The placeholder (Id 0) stores null; a real group stores its GarrilixId, not its
            // local Id.
            wage.GroupId1 = SelectedWage1Group.Id > 0 ? SelectedWage1Group.GarrilixId : (int?)null;
            wage.GroupId2 = SelectedWage2Group.Id > 0 ? SelectedWage2Group.GarrilixId : (int?)null;
            wage.GroupId3 = SelectedWage3Group.Id > 0 ? SelectedWage3Group.GarrilixId : (int?)null;
            wage.OrderPartGroupId = SelectedOrderPartialGroup?.Id > 0 ? SelectedOrderPartialGroup.GarrilixId : (int?)null;
            wage.AppointmentId = WageToEdit.AppointmentId;
            wage.ModTime = DateTime.Now;
            wage.ModUserId = _garrilixStaffId;
        }

        private async Task ExecuteDeleteWageButtonClickedCommand()
        {
            try
            {
                // Deleting is subject to the same edit locks as saving.
                string editLock = GetEditLock();
                if (editLock != null)
                {
                    await _dialogService.ShowAlertAsync(editLock, "Buchung", "OK");
                    return;
                }
                // The delete goes ahead only when it is confirmed.
                if (!await _messageService.ShowMessage("Löschen", "Buchung löschen?", "Ja", "Nein"))
                {
                    return;
                }
                var wage = await _wageDataService.GetWageById(WageToEdit.Id);
                if (wage != null)
                {
                    // The stored booking is marked invalid and updated, not removed.
                    wage.Valid = false;
                    await _wageDataService.UpdateWageAsync(wage);
                }
                App.mainViewLoadWages = true;
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Takes over the last booking of the day (order, wage type, groups, texts) and starts
        /// where it ended.
        /// </summary>
        private async Task ExecuteContinueFromExistingWageButtonClicked()
        {
            if (LastBooking == null)
            {
                await _dialogService.ShowAlertAsync("Keine Buchung an diesem Tag vorhanden.", "Buchung", "OK");
                return;
            }
            var order = AllOrders.FirstOrDefault(i => i.GarrilixId == LastBooking.GarrilixOrderId);
            if (order != null)
            {
                SetOrder(order);
            }
            // The groups are set before the wage type so that ApplyWageType selects them; on a new
            // booking, non-null group defaults of the type still take precedence.
            WageToEdit.GroupId1 = LastBooking.GroupId1;
            WageToEdit.GroupId2 = LastBooking.GroupId2;
            WageToEdit.GroupId3 = LastBooking.GroupId3;
            SelectedWageType = WageTypeList.FirstOrDefault(i => i.GarrilixId == LastBooking.WageTypeId) ?? SelectedWageType;
            // Texts and flags are copied after the type change, because ApplyWageType replaces
            // them with defaults on a new booking.
            WageToEdit.Description = LastBooking.Description;
            WageToEdit.Info = LastBooking.Info;
            WageToEdit.DescriptionOrder = LastBooking.DescriptionOrder;
            WageToEdit.InfoOrder = LastBooking.InfoOrder;
            WageToEdit.Billable = LastBooking.Billable;
            WageToEdit.AfterEffort = LastBooking.AfterEffort;
            OnPropertyChanged(nameof(WageToEdit));
            // The booking starts where the last one ended, or now when that one is still open; the
            // end is cleared.
            SetTimeFrom(LastBooking.TimeTo ?? Now());
            SetTimeTo(null);
        }
        #endregion

        #region Keys and detail views
        public void OnKeyDown(string key)
        {
            // Escape closes any open picker and the overlay.
            if (key == "Escape")
            {
                CloseDetailViews();
            }
        }

        /// <summary>
        /// Closes an open picker or overlay; true when one was open.
        /// </summary>
        public bool CloseDetailViews()
        {
            // Checked before closing, because the flags are reset below.
            bool open = OverlayIsVisible || WageTypePickerIsOpen || WageGroup1PickerIsOpen || WageGroup2PickerIsOpen || WageGroup3PickerIsOpen
                || AppointmentStatePickerIsOpen || OrderPartialGroupPickerIsOpen || TimeFromPickerIsOpen || TimeToPickerIsOpen;
            WageTypePickerIsOpen = WageGroup1PickerIsOpen = WageGroup2PickerIsOpen = WageGroup3PickerIsOpen = false;
            AppointmentStatePickerIsOpen = OrderPartialGroupPickerIsOpen = TimeFromPickerIsOpen = TimeToPickerIsOpen = false;
            // ClearOverlay runs the closing hook only if the overlay was visible.
            ClearOverlay();
            return open;
        }
        #endregion
    }
}
