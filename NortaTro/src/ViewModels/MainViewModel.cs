/*
 * Handles the day-end, pause and resume actions of the main view model by reading and writing wage
 * records through the wage data service. A day end or a pause start closes the staff member's
 * newest open time booking at the current minute, rounded when TimeRounding says so, and a pause
 * start also inserts a pause booking. Resuming ends the newest record of the day and starts a new
 * booking on the order of the record before it, copying that record's details. In team mode with
 * the team leader selected, the first call only fills TeamMembersForSelection and shows the team
 * selection overlay; a later call while that overlay is shown clears it and goes on.
 * RefreshDayBeginAndEndOrder sets the day-begin, day-end and pause order id strings that the other
 * methods compare against.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Resumes work for every member in SelectedTeamMembersForBooking after a pause: for each
        /// member it ends today's newest wage record and starts a new booking on the order of the
        /// record before it. Members with fewer than two wage records today are only reloaded.
        /// LoadWages and the flag resets run inside the loop, so they happen once per member.
        /// </summary>
        private async Task ExecuteResumeLastBookingForTeam()
        {
            foreach (StaffModel staff in SelectedTeamMembersForBooking)
            {
                // All wages are loaded again for each member and filtered in memory to this
                // member's GarrilixStaffId and DateTime.Today, not CalendarSelectedDate.
                List<Wage> wages = (await _wageDataService.GetAllWagesAsync()).Where(i => i.Date == DateTime.Today && i.GarrilixStaffId == staff.GarrilixId).ToList();
                int newWageId = 0;

                // At least two records are needed: the newest is taken as the pause being ended
                // and the second newest as the booking it interrupted.
                if (wages.Count > 1)
                {
                    foreach (var wageRecord in wages)
                    {
                        // Records stored with only TimeFromDate get a TimeFrom built from its hour
                        // and minute so the sort below can place them; these filled values reach
                        // the database only for a record that is updated later.
                        if (wageRecord.TimeFrom == null)
                        {
                            if (wageRecord.TimeFromDate != null)
                            {
                                DateTime tmpTimeFromDate = Convert.ToDateTime(wageRecord.TimeFromDate);
                                wageRecord.TimeFrom = new TimeSpan(tmpTimeFromDate.Hour, tmpTimeFromDate.Minute, 0);
                            }
                        }
                    }

                    // Sorted newest start first, with the higher Id winning a tie; records whose
                    // TimeFrom is still null compare lowest and end up last. Example: starts 08:00
                    // (Id 3), 12:00 (Id 5) and 12:00 (Id 6) give the order 6, 5, 3, so Id 6 is
                    // treated as the pause and Id 5 as the interrupted booking.
                    var wageRecords = wages.OrderByDescending(d => d.TimeFrom).ThenByDescending(d => d.Id);

                    Wage lastRecord = wageRecords.ElementAt(0);
                    Wage secondLastRecord = wageRecords.ElementAt(1);
                    // When the interrupted record is the day-end order the day is over and nothing
                    // is resumed. An empty dayEndOrderGarrilixIdString never matches a real id, so
                    // the check then always passes.
                    if (secondLastRecord.GarrilixOrderId?.ToString() != dayEndOrderGarrilixIdString)
                    {
                        // A record without an order id cannot be resumed, so nothing is started
                        // and the pause record keeps no end time.
                        if (secondLastRecord.GarrilixOrderId != null)
                        {
                            // The order id goes through Convert.ToInt32 before the lookup.
                            var orderToStart = await _getOrderDataService.GetOrderByGarrilixIdAsync(Convert.ToInt32(secondLastRecord.GarrilixOrderId));
                            // The new booking starts now on the same order and takes the wage
                            // type, descriptions, groups, billing, after effort and wage account
                            // of the interrupted record; 0 comes back when nothing was inserted.
                            newWageId = await PrepareTransferStackStartBooking(orderToStart, staff.GarrilixId, staff.ClientId, secondLastRecord);

                            Wage newWage = await _wageDataService.GetWageById(newWageId);
                            // The pause is closed only when the new booking can be read back. Its
                            // end is set to the new booking's possibly rounded start, so the two
                            // records meet without a gap.
                            if (newWage != null)
                            {
                                lastRecord.TimeTo = newWage.TimeFrom;
                                lastRecord.TimeToDate = newWage.TimeFromDate;
                                await _wageDataService.UpdateWageAsync(lastRecord);
                            }
                        }
                    }
                }
                await LoadWages();

                IsDayBeginBookingForTeam = false;
                StartPause = null;
                DayBeginOrEndIsBusy = false;
            }
        }

        /// <summary>
        /// Inserts a new open wage record for the given staff member on orderToStart, starting at
        /// the current minute. With wageToResume it copies that record's wage type and booking
        /// details; without it, the default wage type setting and that type's defaults are used.
        /// Returns the new wage id, or 0 when the order is null or either GarrilixId is not
        /// positive.
        /// </summary>
        private async Task<int> PrepareTransferStackStartBooking(Order orderToStart, int garrilixStaffId, int clientId, Wage wageToResume = null)
        {
            #region create new wage entry to table "wage"

            if (orderToStart == null)
            {
                return 0;
            }

            int wageId = 0;
            if (orderToStart.GarrilixId > 0 && garrilixStaffId > 0)
            {
                // StaffId falls back to 0 when no local staff row has this GarrilixId. Times are
                // cut to whole minutes: at 14:37:52, TimeFrom becomes 14:37 and TimeFromDate
                // becomes today at 14:37:00. Billable defaults to true and AfterEffort to false
                // when no record is resumed.
                var newEntry = new Wage
                {
                    ClientId = clientId,
                    StaffId = _staffDataService.GetStaffByGarrilixId(garrilixStaffId)?.Id ?? 0,
                    GarrilixStaffId = garrilixStaffId,
                    WageTypeId = wageToResume != null ? wageToResume.WageTypeId : settingWageTypeDefault,
                    Date = DateTime.Today,
                    OrderId = orderToStart.Id,
                    OrderName = orderToStart.Name1,
                    OrderNumber = orderToStart.DocumentNumber,
                    OrderSubject = orderToStart.Subject,
                    GarrilixOrderId = orderToStart.GarrilixId,
                    TimeFrom = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0),
                    TimeFromDate = DateTime.Now.AddSeconds(-DateTime.Now.Second),
                    Valid = true,
                    Visible = true,
                    BookingInfo = "",
                    Created = DateTime.Today,
                    CreateUserId = garrilixStaffId,

                    Description = wageToResume?.Description,
                    DescriptionOrder = wageToResume?.DescriptionOrder,
                    Info = wageToResume?.Info,
                    InfoOrder = wageToResume?.InfoOrder,
                    GroupId1 = wageToResume?.GroupId1,
                    GroupId2 = wageToResume?.GroupId2,
                    GroupId3 = wageToResume?.GroupId3,
                    Billable = wageToResume == null || wageToResume.Billable,
                    WageAccountId = wageToResume?.WageAccountId,
                    AfterEffort = wageToResume != null && wageToResume.AfterEffort
                };

                var wage = newEntry;
                // Only a fresh booking takes the wage type defaults, since they would overwrite
                // the details copied from a resumed record.
                if (wageToResume == null)
                {
                    await SetWageTypeDefaultValues(wage);
                }

                #region Rounding

                // CheckRounding returns null when the start is left as is. Otherwise its hour and
                // minute replace both start fields, and TimeFromDate is rebuilt from the wage's
                // Date rather than from the current moment.
                DateTime? roundedTimeFrom = TimeRounding.CheckRounding(wage.TimeFrom, RoundingOrigin.TimeFrom, _logService);
                if (roundedTimeFrom != null)
                {
                    DateTime roundedTime = roundedTimeFrom.Value;
                    wage.TimeFrom = new TimeSpan(roundedTime.Hour, roundedTime.Minute, 0);
                    wage.TimeFromDate = Convert.ToDateTime(wage.Date).AddHours(roundedTime.Hour).AddMinutes(roundedTime.Minute);
                }

                #endregion Rounding

                // When booking against an appointment, the selected appointment list item's Id is
                // stored on the wage. After a successful insert, the same Id is used as the local
                // id to load the appointment.
                if (IsWageOnAppointment)
                {
                    int appointmentId = SelectedAppointmentListItem.Id;
                    wage.AppointmentId = appointmentId;
                }

                // The insert result is returned as is. A value above 0 is what the appointment
                // step below and the callers treat as success.
                wageId = await _wageDataService.InsertWageAsync(wage);

                if (wageId > 0 && IsWageOnAppointment)
                {
                    Appointment localAppointment = await _appointmentDataService.GetAppointmentByLocalIdAsync(SelectedAppointmentListItem.Id);
                    if (AppointmentStates.Count > 0)
                    {
                        // The appointment is moved to the first state with StateType 1, by that
                        // state's GarrilixId. With no states loaded or no such state, the
                        // appointment is not updated.
                        AppointmentState appointmentStarted = AppointmentStates.Where(s => s.StateType == 1).FirstOrDefault();
                        if (appointmentStarted != null)
                        {
                            localAppointment.StateId = appointmentStarted.GarrilixId;
                            await _appointmentDataService.UpdateAppointmentAsync(localAppointment);
                        }
                    }
                }
            }

            #endregion create new wage entry to table "wage"

            return wageId;
        }

        /// <summary>
        /// Copies the wage type's defaults for after effort, descriptions, info texts, the three
        /// groups and billing onto the wage, overwriting the values it held.
        /// </summary>
        private async Task SetWageTypeDefaultValues(Wage wage)
        {
            // WageTypeId holds the wage type's GarrilixId, so the lookup goes by that id and not
            // by the local one.
            WageType wageType = await _wageTypeDataService.GetWageTypeByGarrilixIdAsync(wage.WageTypeId);
            // When no wage type has that id, the wage keeps the values it was built with.
            if (wageType != null)
            {
                wage.AfterEffort = wageType.DefaultAfterEffort;
                wage.Description = wageType.DefaultDescription;
                wage.Info = wageType.DefaultInfo;
                wage.DescriptionOrder = wageType.DefaultDescriptionOrder;
                wage.InfoOrder = wageType.DefaultInfoOrder;
                wage.GroupId1 = wageType.DefaultGroup1Id;
                wage.GroupId2 = wageType.DefaultGroup2Id;
                wage.GroupId3 = wageType.DefaultGroup3Id;
                wage.Billable = wageType.DefaultBilling;
            }
        }

        /// <summary>
        /// Ends the current booking for the user or a single selected team member, or, with the
        /// team leader selected, first opens the team selection overlay. Both day buttons are
        /// disabled, and their previous state is kept in beginDayButtonEnabledSave and
        /// endDayButtonEnabledSave. Whether a pause booking is opened after closing depends on the
        /// StartPause property, which ExecutePauseCommand sets before calling this.
        /// </summary>
        private async Task ExecuteDayEndCommand(bool? startPause = false)
        {
            if (DayBeginOrEndIsBusy == false)
            {
                IsBusy = true;
                beginDayButtonEnabledSave = BeginDayButtonEnabled;
                endDayButtonEnabledSave = EndDayButtonEnabled;
                BeginDayButtonEnabled = false;
                EndDayButtonEnabled = false;

                if (TeamMemberButtonIsVisible && SelectedTeamMember != null && TeamLeaderIsSelected)
                {
                    // On the first call the overlay does not yet show the team selection, so it is
                    // filled and shown and the method returns with both buttons still disabled. If
                    // the overlay already shows it, the overlay is cleared and the wages are
                    // reloaded below.
                    if (!OverlayIsVisible || OverlayContent != teamSelectionView)
                    {
                        List<StaffModel> teamMembersWithOpenWages = await FindTeamMembersWithOpenWages(false, true);
                        TeamMembersForSelection = new ObservableCollection<StaffModel>(teamMembersWithOpenWages);

                        if (settingAllTeamMembersSelectedByDefault)
                        {
                            foreach (var staff in TeamMembersForSelection)
                            {
                                staff.IsSelectedForTeamBooking = true;
                            }
                        }

                        // The list is copied after the optional preselection, so both collections
                        // hold the same StaffModel instances and share their
                        // IsSelectedForTeamBooking flags.
                        AllTeamMembersForSelection = new List<StaffModel>(TeamMembersForSelection);
                        ExecuteTeamMemberCheckboxClickedCommand();

                        TeamSelectionModeText = "Buchung beenden:";
                        teamSelectionView = (TeamSelectionView)ShowOverlay(teamSelectionView);
                        IsDayEndBookingForTeam = true;
                        IsBusy = false;
                        return;
                    }

                    ClearOverlay();
                }
                else
                {
                    int clientid;
                    int garrilixStaffId;
                    // A selected team member who is not the team leader is booked under that
                    // member's client and staff ids; otherwise the logged-in user's own ids are
                    // used.
                    if (TeamMemberButtonIsVisible && SelectedTeamMember != null && !TeamLeaderIsSelected)
                    {
                        clientid = SelectedTeamMember.ClientId;
                        garrilixStaffId = SelectedTeamMember.GarrilixId;
                    }
                    else
                    {
                        clientid = _clientId;
                        garrilixStaffId = _garrilixStaffId;
                    }

                    await PrepareTransferStackDayEndBooking(clientid, garrilixStaffId);
                }

                // Both the cleared-overlay case and the single-member case end here, reloading the
                // wages and resetting StartPause, IsBusy and DayBeginOrEndIsBusy.
                await LoadWages();

                StartPause = null;
                IsBusy = false;
                DayBeginOrEndIsBusy = false;
            }
        }

        /// <summary>
        /// Closes the staff member's newest open time booking on CalendarSelectedDate and, when
        /// StartPause is true, inserts an open pause booking starting at the same minute. Returns
        /// the new pause wage id. Returns 0 when no pause was inserted, when the staff id is not
        /// positive, or when there was nothing to close.
        /// </summary>
        private async Task<int> PrepareTransferStackDayEndBooking(int clientId, int garrilixStaffId)
        {
            int result = 0;
            int dayEndOrderGarrilixId=0;
            // Without a day-end order id the error is logged and 0 is used in its place for the
            // comparison below.
            if (!string.IsNullOrEmpty(dayEndOrderGarrilixIdString))
            {
                dayEndOrderGarrilixId = Convert.ToInt32(dayEndOrderGarrilixIdString);
            }
            else
            {
                await _logService.WriteLogAsync("Wert ist Null", nameof(dayEndOrderGarrilixIdString), LogLevel.Error);
            }

            if (garrilixStaffId > 0)
            {
                List<Wage> wageEntities = (await _wageDataService.GetAllWagesAsync()).Where(i => i.Date == CalendarSelectedDate.Date && i.GarrilixStaffId == garrilixStaffId).ToList();
                List<WageType> wageTypes = await _wageTypeDataService.GetWageTypesAsync();

                // Only wage types with Kind 0 count as time types, so open records of other kinds
                // are never closed here. Records are matched by their WageTypeId against the
                // GarrilixId of these types.
                var wageTimeTypes = wageTypes.Where(i => i.Kind == 0).ToList();

                // A booking counts as open when both TimeTo and TimeToDate are null. Open records
                // on the day-end order are left alone.
                var openBookingRecords = wageEntities.Where(i => i.TimeTo == null && i.TimeToDate == null && i.GarrilixOrderId != dayEndOrderGarrilixId && wageTimeTypes.Select(j=>j.GarrilixId).Contains(i.WageTypeId));

                if (openBookingRecords.Any() && openBookingRecords.ToList().Count > 0)
                {
                    DateTime tmpTime = DateTime.Now;
                    TimeSpan timeTo = new TimeSpan(tmpTime.Hour, tmpTime.Minute, 0);
                    DateTime timeToDate = tmpTime.AddSeconds(-DateTime.Now.Second);

                    // Example: open bookings starting 08:00 (Id 4) and 10:15 (Id 7) leave Id 7 as
                    // the one closed. At 16:42:30 it gets TimeTo 16:42 and TimeToDate 16:42:00.
                    var lastOpenBookingRecords = openBookingRecords.ToList().OrderByDescending(d => d.TimeFrom).ThenByDescending(d => d.Id);
                    var lastOpenBooking = lastOpenBookingRecords.FirstOrDefault();
                    lastOpenBooking.TimeTo = timeTo;
                    lastOpenBooking.TimeToDate = timeToDate;

                    #region Rounding

                    // TimeFrom is passed along so the rounding can take the booking's start into
                    // account. A non-null result replaces both end fields, with TimeToDate rebuilt
                    // from the booking's Date plus the rounded hour and minute.
                    DateTime? roundedTimeTo = TimeRounding.CheckRounding(lastOpenBooking.TimeTo, RoundingOrigin.TimeTo, _logService, lastOpenBooking.TimeFrom);
                    if (roundedTimeTo != null)
                    {
                        DateTime roundedTime = roundedTimeTo.Value;
                        lastOpenBooking.TimeTo = new TimeSpan(roundedTime.Hour, roundedTime.Minute, 0);
                        lastOpenBooking.TimeToDate = Convert.ToDateTime(lastOpenBooking.Date).AddHours(roundedTime.Hour).AddMinutes(roundedTime.Minute);
                    }

                    #endregion Rounding

                    await _wageDataService.UpdateWageAsync(lastOpenBooking);

                    // first day end  or pause
                    if (StartPause == true && pauseOrderGarrilixIdString != null)
                    {
                        // create new starting pause wage entry
                        Order pauseEntity = await _getOrderDataService.GetPauseOrderAsync();
                        // The pause starts at the unrounded minute held in timeTo and timeToDate
                        // and takes staff, client and Date from the closed booking; it has no end
                        // yet. Its WageTypeId is the default wage type setting, or 1 when that
                        // setting is not positive.
                        Wage newPauseEntry = new Wage
                        {
                            TimeFrom = timeTo,
                            TimeFromDate = timeToDate,
                            OrderId = pauseEntity.Id,
                            GarrilixOrderId = pauseEntity.GarrilixId,
                            StaffId = lastOpenBooking.StaffId,
                            GarrilixStaffId = lastOpenBooking.GarrilixStaffId,
                            ClientId = lastOpenBooking.ClientId,
                            OrderName = pauseEntity.Name1,
                            Date = lastOpenBooking.Date,
                            Valid = true,
                            OrderNumber = pauseEntity.DocumentNumber,
                            WageTypeId = (settingWageTypeDefault > 0) ? settingWageTypeDefault : 1
                        };

                        result = await _wageDataService.InsertWageAsync(newPauseEntry);
                    }
                }
                else
                {
                    // Shown when the staff member has no open time booking on that date; the
                    // method then returns 0.
                    await _dialogService.ShowAlertAsync("Keine abzuschließende Buchung vorhanden", "Geht", "OK");
                }
            }

            return result;
        }

        /// <summary>
        /// Starts or ends a pause, guarded by PauseIsBusy so that a second press while one runs
        /// does nothing. The start text runs the day-end path with StartPause true, which closes
        /// the running booking and opens a pause booking; otherwise ResumeLastBooking runs. With
        /// the team leader selected, every text other than the start text takes the resume branch.
        /// </summary>
        private async Task ExecutePauseCommand()
        {
            if (PauseIsBusy == false)
            {
                beginDayButtonEnabledSave = BeginDayButtonEnabled;
                endDayButtonEnabledSave = EndDayButtonEnabled;
                PauseIsBusy = true;

                if (PauseButtonText == pauseStartText)
                {
                    StartPause = true;
                    TeamSelectionModeText = "Pause starten:";
                    await ExecuteDayEndCommand(StartPause);
                }
                else if (((TeamLeaderIsSelected == false && PauseButtonText == pauseEndText) || TeamLeaderIsSelected == true))
                {
                    StartPause = false;
                    TeamSelectionModeText = "Pause beenden:";
                    await ResumeLastBooking();
                }
                PauseIsBusy = false;
            }
        }

        /// <summary>
        /// Ends the current pause of the user or a selected team member by closing the newest wage
        /// record on CalendarSelectedDate and starting a new booking on the order of the record
        /// before it. Exceptions are logged and not rethrown, so the caller still resets
        /// PauseIsBusy.
        /// </summary>
        private async Task ResumeLastBooking()
        {
            try
            {
                int garrilixStaffId;
                if (TeamMemberButtonIsVisible && TeamLeaderIsSelected == false && SelectedTeamMember != null)
                {
                        garrilixStaffId = SelectedTeamMember.GarrilixId;
                }
                else if (TeamMemberButtonIsVisible && TeamLeaderIsSelected == true)
                {
                    garrilixStaffId = _garrilixStaffId;

                    // For the team leader, the first call builds the selection lists, shows the
                    // overlay and returns. A call while the team selection overlay is shown clears
                    // it and resumes the leader's own booking below.
                    if (!OverlayIsVisible || OverlayContent != teamSelectionView)
                    {
                        List<StaffModel> teamMembersWithOpenWages = await FindTeamMembersWithOpenWages(false, false);
                        List<StaffModel> teamMembersInPause = await FindTeamMembersWithOpenWages(true, true);

                        // When some members are working and others are in a pause, the user picks
                        // which action the team selection is for; any other answer ends the
                        // method.
                        if (teamMembersWithOpenWages.Count > 0 && teamMembersInPause.Count > 0)
                        {
                            var choice = await _dialogService.ShowChoiceDialog(pauseText, ChoiceDialogCancelButton, null, "Pause starten", "Pause beenden");

                            switch (choice)
                            {
                                case "Pause starten":
                                    TeamMembersForSelection = new ObservableCollection<StaffModel>(teamMembersWithOpenWages);
                                    TeamSelectionModeText = "Pause starten:";
                                    StartPause = true;
                                    break;

                                case "Pause beenden":
                                    TeamMembersForSelection = new ObservableCollection<StaffModel>(teamMembersInPause);
                                    TeamSelectionModeText = "Pause beenden:";
                                    StartPause = false;
                                    break;

                                default:
                                    IsBusy = false;
                                    return;
                            }
                        }
                        else if (teamMembersWithOpenWages.Count > 0)
                        {
                            StartPause = true;
                            TeamSelectionModeText = "Pause starten:";

                            TeamMembersForSelection = new ObservableCollection<StaffModel>(teamMembersWithOpenWages);
                        }
                        else if (teamMembersInPause.Count > 0)
                        {
                            StartPause = false;
                            TeamSelectionModeText = "Pause beenden:";
                            TeamMembersForSelection = new ObservableCollection<StaffModel>(teamMembersInPause);
                        }

                        // If neither list has a member, TeamMembersForSelection and StartPause
                        // keep the values they had before.
                        if (settingAllTeamMembersSelectedByDefault)
                        {
                            foreach (var staff in TeamMembersForSelection)
                            {
                                staff.IsSelectedForTeamBooking = true;
                            }
                        }

                        teamSelectionView = (TeamSelectionView)ShowOverlay(teamSelectionView);

                        // A pause start is flagged as a team day-end booking and a pause end as a
                        // team day-begin booking, the same flags the day-end command sets and the
                        // team resume resets.
                        if (StartPause != null && StartPause == true)
                        {
                            IsDayEndBookingForTeam = true;
                        }
                        else
                        {
                            IsDayBeginBookingForTeam = true;
                        }

                        IsBusy = false;
                        return;
                    }

                    ClearOverlay();
                }
                else
                {
                    garrilixStaffId = _garrilixStaffId;
                }

                // Unlike the team path, records are taken from CalendarSelectedDate instead of
                // today.
                List<Wage> wages = (await _wageDataService.GetAllWagesAsync()).Where(i => i.Date == CalendarSelectedDate.Date && i.GarrilixStaffId == garrilixStaffId).ToList();

                if (wages.Count > 0)
                {
                    foreach (var wageRecord in wages)
                    {
                        if (wageRecord.TimeFrom == null)
                        {
                            if (wageRecord.TimeFromDate != null)
                            {
                                DateTime tmpTimeFromDate = Convert.ToDateTime(wageRecord.TimeFromDate);
                                wageRecord.TimeFrom = new TimeSpan(tmpTimeFromDate.Hour, tmpTimeFromDate.Minute, 0);
                            }
                        }
                    }

                    // The filter repeats the staff and date match and drops records with a null
                    // Date. The sort is the same as in the team path: newest TimeFrom first, the
                    // higher Id first on a tie, null starts last.
                    var wageRecords = wages.Where(i =>
                    {
                        if (i.GarrilixStaffId == garrilixStaffId)
                        {
                            DateTime? dt = i.Date;
                            var cd = CalendarSelectedDate;
                            if (dt == null) return false;
                            return dt == cd;
                        }
                        return false;
                    }).OrderByDescending(d => d.TimeFrom).ThenByDescending(d => d.Id);

                    // Needs at least two records: ElementAt(1) is the interrupted booking and
                    // ElementAt(0) the pause.
                    if (wageRecords.Any() && wageRecords.ToList().Count > 1)
                    {
                        Wage secondLastRecord = wageRecords.ElementAt(1);
                        if (secondLastRecord.GarrilixOrderId?.ToString() != dayEndOrderGarrilixIdString)
                        {
                            if (secondLastRecord.GarrilixOrderId != null)
                            {
                                var orderToResume = await _getOrderDataService.GetOrderByGarrilixIdAsync(Convert.ToInt32(secondLastRecord.GarrilixOrderId));
                                int newWageId = await PrepareTransferStackStartBooking(orderToResume, garrilixStaffId, clientId, secondLastRecord);

                                // When no booking was inserted, the pause keeps no end time and
                                // the wage list is not reloaded, but IsBusy is still cleared.
                                if (newWageId > 0)
                                {
                                    // The pause (the newest record) ends where the resumed booking
                                    // starts, as in the team path.
                                    Wage newWage = await _wageDataService.GetWageById(newWageId);
                                    Wage lastRecord = wageRecords.ElementAt(0);
                                    lastRecord.TimeTo = newWage.TimeFrom;
                                    lastRecord.TimeToDate = newWage.TimeFromDate;
                                    await _wageDataService.UpdateWageAsync(lastRecord);

                                    // The resumed order is recorded under the logged-in user's
                                    // _garrilixStaffId, also when the booking belongs to a team
                                    // member.
                                    await _orderDataService.UpdateRecentOrders(_garrilixStaffId, orderToResume.GarrilixId, "Wage");

                                    await LoadWages();
                                    StartPause = null;
                                }
                                IsBusy = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Reads the day-begin, day-end and pause orders and derives from them which buttons are
        /// shown and the GarrilixId strings the booking methods compare against. A missing order
        /// yields an empty string. The day-begin button is also shown without an order when
        /// settingDayBeginOrderOption is on. The three strings are then stored as app properties
        /// and in the static App fields.
        /// </summary>
        public async Task RefreshDayBeginAndEndOrder()
        {
            // The begin/end grid is shown with the personal wage license, or with the order wage
            // license when the day-begin option is on.
            ShowBeginEndButtonGrid = LicenseWagePersonal || (LicenseWageOrder && settingDayBeginOrderOption);

            Order dayBeginOrder = await _getOrderDataService.GetDayBeginOrderAsync();
            if (dayBeginOrder != null || settingDayBeginOrderOption == true)
            {
                dayBeginOrderGarrilixIdString = (dayBeginOrder == null) ? string.Empty : dayBeginOrder.GarrilixId.ToString();
                BeginDayButtonIsVisible = true;
            }
            else
            {
                dayBeginOrderGarrilixIdString = string.Empty;
                BeginDayButtonIsVisible = false;
            }

            Order dayEndOrder = await _getOrderDataService.GetDayEndOrderAsync();
            if (dayEndOrder != null)
            {
                dayEndOrderGarrilixIdString = dayEndOrder.GarrilixId.ToString();
                EndDayButtonIsVisible = true;
            }
            else
            {
                dayEndOrderGarrilixIdString = string.Empty;
                EndDayButtonIsVisible = false;
            }

            Order pauseOrder = await _getOrderDataService.GetPauseOrderAsync();
            if (pauseOrder != null)
            {
                pauseOrderGarrilixIdString = pauseOrder.GarrilixId.ToString();
                PauseButtonIsVisible = true;
            }
            else
            {
                pauseOrderGarrilixIdString = string.Empty;
                PauseButtonIsVisible = false;
            }

            await App.SetProperties("daybeginorderid", dayBeginOrderGarrilixIdString);
            await App.SetProperties("dayendorderid", dayEndOrderGarrilixIdString);
            await App.SetProperties("pauseorderid", pauseOrderGarrilixIdString);

            App.dayBeginOrderGarrilixId = dayBeginOrderGarrilixIdString;
            App.dayEndOrderGarrilixId = dayEndOrderGarrilixIdString;
            App.pauseOrderGarrilixId = pauseOrderGarrilixIdString;
        }
    }
}
