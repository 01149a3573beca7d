/*
 * Turns stored wage bookings into display models and handles what the user does with them in the
 * main view. PrepareWageModel copies a Wage into a WageModel, fills order name, number and subject
 * from an order lookup, and decides IsEditable and IsDeletable from settings, ownership, proofing,
 * the staff day and the order state. A tapped wage goes either to the edit page or to the detail
 * overlay; edit and delete both read the order again and refuse canceled or completed orders. The
 * rest toggles the dashboard layout, re-sorts the wages grid by replacing Wages, and filters
 * appointments by search words.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Data;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Views;

namespace NortaTro.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        #region Methods
        /// <summary>
        /// Builds the model in one pass and looks the order up at most once, reusing it for the
        /// edit decision. When the order is found, its name, number and subject are also written
        /// onto the passed wage entity, so the caller's object changes too.
        /// </summary>
        private async Task<WageModel> PrepareWageModel(Wage wage)
        {
            var model = new WageModel
            {
                Id = wage.Id,
                GarrilixId = wage.GarrilixId,
                Date = wage.Date,
                StaffId = wage.StaffId,
                ClientId = wage.ClientId,
                GarrilixStaffId = wage.GarrilixStaffId,
                AppointmentId = wage.AppointmentId,
                TimeFrom = wage.TimeFrom,
                TimeTo = wage.TimeTo,
                TimeFromDate = wage.TimeFromDate,
                TimeToDate = wage.TimeToDate,
                OrderId = wage.OrderId,
                WageTypeId = wage.WageTypeId
            };
            // Starts as a new Order rather than null, so a wage without an order id still reaches
            // the state check below with this instance; the null branch is reached only when the
            // lookup itself returns null.
            Order wageOrder = new Order();
            if (wage.GarrilixOrderId != null)
            {                
                if (wage.GarrilixOrderId > 0 && wage.GarrilixOrderId != null)
                {
                    var order = await _getOrderDataService.GetOrderByGarrilixIdAsync((int)wage.GarrilixOrderId);
                    wageOrder = order;
                    if (order != null)
                    {
                        // Name1 and Name2 are joined by one space, e.g. "A" and "B" give "A B".
                        // When the lookup returns null the wage keeps its stored order fields.
                        wage.OrderName = order.Name1 + " " + order.Name2;
                        wage.OrderNumber = order.DocumentNumber;
                        wage.OrderSubject = order.Subject;
                    }
                }
            }
            model.GarrilixOrderId = wage.GarrilixOrderId;
            model.OrderName = wage.OrderName;
            model.OrderNumber = wage.OrderNumber;
            model.OrderSubject = wage.OrderSubject;
            model.Info = wage.Info;
            model.Description = wage.Description;
            model.DescriptionOrder = wage.DescriptionOrder;
            model.InfoOrder = wage.InfoOrder;
            model.Amount = wage.Amount;
            model.AmountOrder = wage.AmountOrder;
            model.Visible = wage.Visible;
            model.Valid = wage.Valid;
            model.Created = wage.Created;
            model.Billable = wage.Billable;
            model.OrderPartGroupId = wage.OrderPartGroupId;
            model.AfterEffort = wage.AfterEffort;
            model.GroupId1 = wage.GroupId1;
            model.GroupId2 = wage.GroupId2;
            model.GroupId3 = wage.GroupId3;
            model.CreateUserId = wage.CreateUserId;
            model.AmountProofed = wage.AmountProofed;

            // Permissions are decided in two stages: ownership and wage type set both flags first,
            // and only a wage that is still editable is then narrowed by proofing, age, staff day
            // and order state.
            var wageCanBeEdited = true;
            var wageCanBeDeleted = true;

            // Passes when editing foreign wages is allowed, or the wage's staff id or creator
            // equals the current staff id. The wage type must then appear in the comma-separated
            // setting; with "1,4", type 4 keeps both flags and type 2 clears them, and an empty
            // setting clears them too.
            if (settingEditForeignWagesCreatedByForeignUsers == true ||
                (model.GarrilixStaffId == _garrilixStaffId || model.CreateUserId == _garrilixStaffId))
            {
                if (settingWageTypeVisible != "" &&
                    settingWageTypeVisible.Split(',').Contains(model.WageTypeId.ToString()))
                {
                }
                else
                {
                    wageCanBeEdited = false;
                    wageCanBeDeleted = false;
                }
            }
            else
            {
                wageCanBeEdited = false;
                wageCanBeDeleted = false;
            }

            if (wageCanBeEdited)
            {
                // Any positive proofed amount locks editing, and because deletability is
                // recomputed from editability below, it locks deleting as well.
                if (model.AmountProofed != null && model.AmountProofed > 0)
                {
                    wageCanBeEdited = false;
                }
                else
                {
                    DateTime currentDate = System.DateTime.Today;
                    // With settingEditAmountDaysInPast 7 and today the 10th, the limit is the 3rd:
                    // a wage dated the 3rd can still be edited, one dated the 2nd cannot.
                    var minDateToEdit = currentDate.AddDays(-settingEditAmountDaysInPast);
                    StaffDayModel staffDay;

                    if (!TeamLeaderIsSelected)
                    {
                        // The staff day for the wage's staff and date decides proofing; if none is
                        // found, the null-conditional yields null and the proofed-icon condition
                        // passes.
                        staffDay = await _staffDayDataService.GetStaffDayByGarrilixStaffIdAndDateAsync(model.GarrilixStaffId, model.Date);
                    }
                    else
                    {
                        staffDay = await _staffDayDataService.GetStaffDayByGarrilixStaffIdAndDateAsync(model.GarrilixStaffId, model.Date);
                    }

                    if (wageOrder != null)
                    {
                        // All four must hold: the date is within the window, the staff day has no
                        // proofed icon, wage editing is enabled, and the order is neither
                        // Completed nor Canceled. Completed blocks here regardless of the setting
                        // that EditWageButtonClicked checks.
                        wageCanBeEdited =  model.Date >= minDateToEdit && 
                        string.IsNullOrEmpty(staffDay?.ProofedIcon) &&
                        settingEditWages && (wageOrder.State != (int)OrderState.Completed && wageOrder.State != (int)OrderState.Canceled);
                    }
                    else
                    {
                        wageCanBeEdited = false;
                    }
                }

                // Deleting requires editing to be allowed and the delete setting to be on.
                wageCanBeDeleted = wageCanBeEdited && settingDeleteWage;
            }

            model.IsEditable = wageCanBeEdited;
            model.IsDeletable = wageCanBeDeleted;
            // A missing TimeFrom is derived from TimeFromDate with seconds dropped, e.g. 14:35:50
            // becomes 14:35:00; the same is done for TimeTo below.
            if (wage.TimeFrom == null && wage.TimeFromDate != null)
            {
                var timeFromDate = wage.TimeFromDate.Value;
                model.TimeFrom = new TimeSpan(timeFromDate.Hour, timeFromDate.Minute, 0);
            }
            if (wage.TimeTo == null && wage.TimeToDate != null)
            {
                var timeToDate = wage.TimeToDate.Value;
                model.TimeTo = new TimeSpan(timeToDate.Hour, timeToDate.Minute, 0);
            }
            model.CreateUserId = wage.CreateUserId;
            model.ModUserId = wage.ModUserId;
            model.Created = wage.Created;
            model.ModTime = wage.ModTime;
            return model;
        }

        /// <summary>
        /// Accepts taps from both the list view and the data grid; any other argument leaves the
        /// selection null and nothing happens. The tapped item must be a WageModel, otherwise the
        /// cast throws.
        /// </summary>
        private async Task ExecuteShowWageDetailsCommand(object e)
        {
            WageModel selectedWage = null;

            if (e is ItemTappedEventArgs args)
            {
                selectedWage = (WageModel)args.ItemData;
            }
            else if (e is GridTappedEventArgs gridArgs)
            {
                selectedWage = (WageModel)gridArgs.RowData;
            }

            if (selectedWage != null)
            {
                // test if edit or show details
                if ((DateTime?)selectedWage.TimeToDate == null && selectedWage.IsEditable)
                {
                    // Only an editable wage with no TimeToDate is opened for editing, and failures
                    // there are logged without telling the user; every other tapped wage goes to
                    // ShowWageDetails.
                    try
                    {
                        await EditWageButtonClicked(selectedWage);
                    }
                    catch(Exception ex)
                    {
                        await _logService.WriteLogAsync(ex, filePath, nameof(ExecuteShowWageDetailsCommand));
                    }
                    
                }
                else
                {
                    await ShowWageDetails(selectedWage);
                }
            }
        }

        /// <summary>
        /// Reads the order again right before navigating, so its current state counts rather than
        /// the state seen when the model was prepared. Canceled orders always block, completed ones
        /// unless settingAllowBookingOnCompletedOrders is on. Any exception, including a failed
        /// cast, is logged and swallowed.
        /// </summary>
        private async Task EditWageButtonClicked(object wageObjToEdit)
        {
            try
            {
                var wageToEdit = (WageModel)wageObjToEdit;

                
                // Entries without an order have nothing to re-read and open directly.
                if (wageToEdit.GarrilixOrderId == null || wageToEdit.GarrilixOrderId <= 0)
                {
                    await _navigationService.NavigateToAsync<WagesViewModel>(wageToEdit);
                    return;
                }
                // Reached only with a positive GarrilixOrderId, so the conversion gets a value
                // that is present.
                int orderGarrilixId = Convert.ToInt32(wageToEdit.GarrilixOrderId);
                var wageOrder = await _getOrderDataService.GetOrderByGarrilixIdAsync(orderGarrilixId);

                // A missing order is reported to the user instead of opening the edit page.
                if (wageOrder == null)
                {
                    await _dialogService.ShowAlertAsync("Kein Auftrag zu dieser Buchung gefunden. Möglicherweise wurden die Berechtigungen verändert.", "Fehler", "OK");
                }
                else
                {
                    if ((wageOrder.State == (int)OrderState.Completed && !settingAllowBookingOnCompletedOrders) ||
                    wageOrder.State == (int)OrderState.Canceled)
                    {
                        await _dialogService.ShowAlertAsync($"Auftrag {wageOrder.DocumentNumber} ist bereits abgeschlossen und kann nicht mehr verändert werden", "Auftrag abgeschlossen", "OK");
                    }
                    else
                    {
                        await _navigationService.NavigateToAsync<WagesViewModel>(wageToEdit);
                    }
                }
                
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(EditWageButtonClicked));
            }
        }

        /// <summary>
        /// Runs the same order checks as editing, then asks for confirmation and removes the
        /// booking softly. The order check runs only when OrderId is positive; the lookup itself
        /// uses GarrilixOrderId. Exceptions are logged and swallowed.
        /// </summary>
        private async Task ExecuteDeleteWageButtonClickedCommand(WageModel wageToDelete)
        {
            try
            {
                if (wageToDelete != null)
                {
                    if (wageToDelete.OrderId != null && wageToDelete.OrderId > 0)
                    {
                        int orderGarrilixId = Convert.ToInt32(wageToDelete.GarrilixOrderId);
                        var wageOrder = await _getOrderDataService.GetOrderByGarrilixIdAsync(orderGarrilixId);

                        if (wageOrder == null)
                        {
                            await _dialogService.ShowAlertAsync("Kein Auftrag zu dieser Buchung gefunden. Möglicherweise wurden die Berechtigungen verändert.", "Fehler", "OK");
                            return;
                        }

                        // Like the edit path, state 3 always blocks and state 1 blocks unless
                        // booking on completed orders is allowed.
                        if ((wageOrder.State == (int)OrderState.Completed && !settingAllowBookingOnCompletedOrders) ||
                        wageOrder.State == (int)OrderState.Canceled)
                        {
                            await _dialogService.ShowAlertAsync($"Auftrag {wageOrder.DocumentNumber} ist bereits abgeschlossen und kann nicht mehr verändert werden", "Auftrag abgeschlossen", "OK");
                            return;
                        }

                    }

                    // The local Id is looked up here; the log below records both Id and
                    // GarrilixId.
                    var wageId = wageToDelete.Id;
                    // If no entity exists for the Id, the method ends without a message or log.
                    var wageEntity = await _wageDataService.GetWageById(wageId);
                    if (wageEntity != null)
                    {
                        // Only a confirming answer continues; declining leaves the booking
                        // untouched.
                        var deleteWage = await _messageService.ShowMessage("Löschen", "Buchung löschen?", "Ja", "Nein");
                        if (deleteWage)
                        {
                            // The row is kept and marked invalid, then saved; afterwards the
                            // overlay is closed, the deletion is logged and the wages are loaded
                            // again.
                            wageEntity.Valid = false;
                            await _wageDataService.UpdateWageAsync(wageEntity);
                            ClearOverlay();
                            await _logService.WriteLogAsync("Buchung gelöscht", "Id/GarrilixId: " + wageEntity.Id.ToString() + "/" + wageEntity.GarrilixId.ToString(), LogLevel.Info, null, filePath, nameof(ExecuteDeleteWageButtonClickedCommand));
                            await LoadWages();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(ExecuteDeleteWageButtonClickedCommand));
            }
        }

        /// <summary>
        /// Details need a positive GarrilixOrderId; without one only an error log with the wage's
        /// GarrilixId is written and the user sees nothing.
        /// </summary>
        private async Task ShowWageDetails(WageModel wageModel)
        {
            if (wageModel.GarrilixOrderId != null && wageModel.GarrilixOrderId > 0)
            {
                int orderGarrilixId = Convert.ToInt32(wageModel.GarrilixOrderId);
                var wageOrder = await _getOrderDataService.GetOrderByGarrilixIdAsync(orderGarrilixId);

                if (wageOrder == null)
                {
                    await _dialogService.ShowAlertAsync("Kein Auftrag zu dieser Buchung gefunden. Möglicherweise wurden die Berechtigungen verändert.", "Fehler", "OK");                  
                }
                else
                {
                    // The partial group section is shown only when the wage has an
                    // OrderPartGroupId and the display setting is true.
                    OrderPartialGroupDetailViewIsVisible = (wageModel.OrderPartGroupId != null && settingDisplayOrderPartialGroup == true) ? true : false;
                    // The existing view instance is handed to ShowOverlay and the returned one is
                    // stored back in the field, so the overlay view is reused across taps; Wage
                    // and Order are set after it is shown.
                    wageDetailView = (WageDetailView)ShowOverlay<WageDetailView>(wageDetailView);                    
                    wageDetailView.Wage = wageModel;
                    wageDetailView.Order = new OrderModel().ConvertFromEntity(wageOrder);
                }
            }
            else
            {
                await _logService.WriteLogAsync($"GarrilixId = {wageModel.GarrilixId}", null, LogLevel.Error, null, filePath, nameof(ShowWageDetails));
            }
        }

        /// <summary>
        /// IsList is always the opposite of IsGrid; the result is persisted as "True" or "False"
        /// under the dashboard key.
        /// </summary>
        private async Task ExecuteChangeDashboardWageViewCommand()
        {
            DashboardWageViewIsGrid = !DashboardWageViewIsGrid;
            DashboardWageViewIsList = !DashboardWageViewIsGrid;
            await App.SetProperties("dashboard_Wage_View_Is_List", DashboardWageViewIsList.ToString());
        }

        /// <summary>
        /// Uses the first newly added sort column only; First throws if the event has none. The
        /// matching property is ordered with LINQ and the result replaces Wages as a new collection
        /// rather than reordering it in place.
        /// </summary>
        private void ExecuteSortWagesCommand(object e)
        {
            SortColumnDescription column = ((DataGridSortColumnsChangedEventArgs)e).AddedItems.First();
            var columnName = column.ColumnName;
            var sortDirection = column.SortDirection;

            List<WageModel> sortedWages = new List<WageModel>();

            if (columnName == nameof(WageModel.StaffName) && sortDirection == ListSortDirection.Ascending)
            {
                sortedWages = Wages.OrderBy(i => i.StaffName).ToList();
            }
            else if (columnName == nameof(WageModel.StaffName) && sortDirection == ListSortDirection.Descending)
            {
                sortedWages = Wages.OrderByDescending<WageModel, string>(i => i.StaffName).ToList();
            }
            else if (columnName == nameof(WageModel.TimeFromDisplay) && sortDirection == ListSortDirection.Ascending)
            {
                sortedWages = Wages.OrderBy(i => i.TimeFromDisplay).ToList();
            }
            else if (columnName == nameof(WageModel.TimeFromDisplay) && sortDirection == ListSortDirection.Descending)
            {
                sortedWages = Wages.OrderByDescending<WageModel, DateTime?>(i => i.TimeFromDisplay).ToList();
            }
            else if (columnName == nameof(WageModel.TimeToDisplay) && sortDirection == ListSortDirection.Ascending)
            {
                sortedWages = Wages.OrderBy(i => i.TimeToDisplay).ToList();
            }
            else if (columnName == nameof(WageModel.TimeToDisplay) && sortDirection == ListSortDirection.Descending)
            {
                sortedWages = Wages.OrderByDescending<WageModel, DateTime?>(i => i.TimeToDisplay).ToList();
            }
            else if (columnName == nameof(WageModel.AmountString) && sortDirection == ListSortDirection.Ascending)
            {
                sortedWages = Wages.OrderBy(i => i.AmountString).ToList();
            }
            else if (columnName == nameof(WageModel.AmountString) && sortDirection == ListSortDirection.Descending)
            {
                sortedWages = Wages.OrderByDescending<WageModel, string>(i => i.AmountString).ToList();
            }
            else if (columnName == nameof(WageModel.WageTypeName) && sortDirection == ListSortDirection.Ascending)
            {
                sortedWages = Wages.OrderBy(i => i.WageTypeName).ToList();
            }
            else if (columnName == nameof(WageModel.WageTypeName) && sortDirection == ListSortDirection.Descending)
            {
                sortedWages = Wages.OrderByDescending<WageModel, string>(i => i.WageTypeName).ToList();
            }
            else if (columnName == nameof(WageModel.InfoString) && sortDirection == ListSortDirection.Ascending)
            {
                sortedWages = Wages.OrderBy(i => i.InfoString).ToList();
            }
            else if (columnName == nameof(WageModel.InfoString) && sortDirection == ListSortDirection.Descending)
            {
                sortedWages = Wages.OrderByDescending<WageModel, string>(i => i.InfoString).ToList();
            }
            else if (columnName == nameof(WageModel.Description) && sortDirection == ListSortDirection.Ascending)
            {
                sortedWages = Wages.OrderBy(i => i.Description).ToList();
            }
            else if (columnName == nameof(WageModel.Description) && sortDirection == ListSortDirection.Descending)
            {
                sortedWages = Wages.OrderByDescending<WageModel, string>(i => i.Description).ToList();
            }
            Wages = new ObservableCollection<WageModel>(sortedWages);
        }

        /// <summary>
        /// An async void wrapper for callers that cannot await; exceptions from the awaited task do
        /// not reach the caller.
        /// </summary>
        public async void SearchAppointments()
        {
            await SearchAppointmentsCommandExecute();
        }

        /// <summary>
        /// Each search word narrows the result further, while one word may match any of the listed
        /// fields. For example "meyer 12" keeps appointments where some field contains "meyer" and
        /// some field contains "12". Matching is case-insensitive through ToLower, and dates are
        /// matched on their default ToString text. Filtering starts from AppointmentsSave, not from
        /// the shown Appointments. Repeated spaces produce empty words, and Contains with an empty
        /// string is always true, so they filter nothing out.
        /// </summary>
        private async Task SearchAppointmentsCommandExecute()
        {
            if (!string.IsNullOrEmpty(SearchedAppointmentsText) && AllAppointments != null && AllAppointments.Count > 0)
            {
                var searchWords = SearchedAppointmentsText.ToLower().Split(' ');
                var filteredAppointments = AppointmentsSave;
                foreach (var word in searchWords)
                {
                    filteredAppointments = filteredAppointments.Where(x => x.DateFrom.ToString().ToLower().Contains(word) ||
                                             x.DateTo.ToString().ToLower().Contains(word) ||
                                             (x.OrderName1 != null && x.OrderName1.ToLower().Contains(word)) ||
                                             (x.OrderNumber != null && x.OrderNumber.ToLower().Contains(word)) ||
                                             (x.OrderSubject != null && x.OrderSubject.ToLower().Contains(word)) ||
                                             (x.Street != null && x.Street.ToLower().Contains(word)) ||
                                             (x.Subject != null && x.Subject.ToLower().Contains(word)) ||
                                             (x.Info != null && x.Info.ToLower().Contains(word)) ||
                                             (x.StaffName != null && x.StaffName.ToLower().Contains(word)) ||
                                             (x.StateString != null && x.StateString.ToLower().Contains(word))
                    ).ToList();
                }
                Appointments = new ObservableCollection<AppointmentModel>(filteredAppointments);
            }
            else if (SearchedAppointmentsText == string.Empty)
            {
                await LoadSchedulerTasks();             
            }
        }

        /// <summary>
        /// Reloads the scheduler tasks before the inline calendar events are prepared.
        /// </summary>
        public async Task ExecuteRefreshAppointmentsCommand()
        {
            await LoadSchedulerTasks();
            await PrepareCalendarInlineEvents();
        }
        #endregion
    }
}
