/*
 * Handles NFC tag scans that identify staff members and open their time bookings. It also opens
 * document-archive URLs after filling in placeholders, and holds two small helpers. A scan turns
 * the tag's byte identifier into a staff lookup key and can bind an unknown tag to a staff member
 * who has none. It may add that person to a daily temporary team and make that team active. It
 * then either edits the person's newest open time booking or opens the wages page.
 * MessageReceivedIsBusy and IsBusy stay set for the whole scan and are cleared in a finally block.
 */
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Data;
using Plugin.NFC;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using DataServices = NortaTro.Services.Data;
using ZXing.Mobile;
using Forms = Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using Telerik.XamarinForms.DataGridCommon.Commands;
using System.Net.Http;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Crashes;

namespace NortaTro.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The handler is async void, so every exception is caught and logged below rather than
        /// left to escape to the event source.
        /// </summary>
        public async void Current_OnMessageReceived(Plugin.NFC.ITagInfo tagInfo)
        {
            // A tag that arrives while another scan is still running is logged and dropped. The
            // flags are left alone because the running scan owns them and clears them itself.
            if (MessageReceivedIsBusy)
            {
                await _logService.WriteLogAsync("MessageReceivedIsBusy = true");
                return;
            }

            try
            {
                MessageReceivedIsBusy = true;
                IsBusy = true;
                // Unsubscribing and stopping the listener are queued on the main thread and not
                // awaited. Each scan therefore ends the NFC session, and listening must be started
                // again before another tag is handled.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                    await NFCStopListening();
                });

                if (tagInfo == null)
                {
                    await _dialogService.ShowAlertAsync("Kein Tag gefunden", "NFC", "OK");
                    MessageReceivedIsBusy = false;
                    IsBusy = false;
                    return;
                }

                var identifier = tagInfo.Identifier;
                if (identifier == null)
                {
                    await _logService.WriteLogAsync("identifier is null");
                    // This early return, like the others, still clears both busy flags through the
                    // finally block.
                    return;
                }

                // The hex form only feeds the dialog title.
                string identifierBytes = Plugin.NFC.NFCUtils.ByteArrayToHexString(identifier, null);
                // The lookup key joins the decimal byte values with no separator, so bytes {4,
                // 161} become "4161".
                string identifierByteArrayString = string.Join("", identifier);
                string title = string.IsNullOrWhiteSpace(identifierBytes) ? "Tag Info" : $"Tag [{identifierBytes}]";

                await _logService.WriteLogAsync("Tag gefunden", identifierByteArrayString, LogLevel.Debug);

                // An identifier array with no bytes yields an empty key, and that tag is rejected
                // as unsupported.
                if (string.IsNullOrEmpty(identifierByteArrayString))
                {
                    await _dialogService.ShowAlertAsync("Tag wird nicht unterstützt!", title, "OK");
                    return;
                }

                var scannedStaff = await _staffDataService.GetStaffByRfidAsync(identifierByteArrayString);
                if (scannedStaff == null)
                {
                    var shouldAssign = await _messageService.ShowMessage(
                       "NFC-Tag entdeckt",
                       "Unbekanntes Personal gescannt. Diesen Tag einem Personal zuweisen?",
                       "Personal zuweisen",
                       "Abbrechen");

                    if (shouldAssign)
                    {
                        var availableStaffs = await _staffDataService.GetStaffWithoutRfidAsync();
                        // Only staff without an RFID are offered, labelled "(Number) Name" and
                        // sorted by name. The cancel button text also serves as the "no choice"
                        // result.
                        string staffsChoice = await _dialogService.ShowChoiceDialog("Personal wählen", ChoiceDialogCancelButton, null, availableStaffs.OrderBy(x => x.Name).Select(i => "(" + i.Number + ") " + i.Name).ToArray());

                        string selectedStaffName = staffsChoice;

                        if (!string.IsNullOrEmpty(selectedStaffName) && selectedStaffName != ChoiceDialogCancelButton)
                        {
                            // The chosen label is mapped back by rebuilding the same label for
                            // each candidate. If two staff share a label, the first match is
                            // taken.
                            var selectedStaff = availableStaffs.Where(i => "(" + i.Number + ") " + i.Name == selectedStaffName).FirstOrDefault();
                            if (selectedStaff != null)
                            {
                                scannedStaff = selectedStaff;
                                await _staffDataService.SetStaffRfId(selectedStaff.GarrilixId, identifierByteArrayString);
                            }
                        }
                    }
                }

                // When the tag stays unassigned, scannedStaff is null, the lifted comparison is
                // false, and the scan ends here.
                if (scannedStaff?.GarrilixId > 0)
                {

                    if (settingEnableTempTeams)
                    {

                        var tempTeam = await _teamDataService.GetTempTeamAsync();

                        if (tempTeam == null)
                        {
                            // A temp team created here has GarrilixId -1; the membership check and
                            // active-team comparison below use that value.
                            tempTeam = new NortaTro.Data.Entities.Team()
                            {
                                ClientId = _clientId,
                                GarrilixTeamLeaderStaffId = _garrilixStaffId,
                                Name = "Tagesteam " + DateTime.Today.ToString("dd.MM.yyyy"),
                                TempTeamDate = DateTime.Today,
                                Valid = true,
                                Visible = true,
                                GarrilixId = -1
                            };
                            // The insert's returned Id is stored on the team. An Id of 0 is
                            // treated as a failed insert.
                            tempTeam.Id = await _teamDataService.InsertTeamAsync(tempTeam);

                            if (tempTeam.Id == 0)
                            {
                                await _dialogService.ShowAlertAsync("Tagesteam konnte nicht erstellt werden.", "Fehler", "OK");

                            }
                            else
                            {

                                // In a newly created team, the logged-in staff member
                                // (_garrilixStaffId) becomes its first member.
                                var currentStaff = await _staffDataService.GetStaffByGarrilixIdAsync(_garrilixStaffId);
                                if (currentStaff != null)
                                {
                                    await _teamDataService.InsertTeamAssign(tempTeam, currentStaff);
                                }
                            }


                        }

                        bool loadTeam = false;
                        // Members are looked up by the team's GarrilixId. The scanned person is
                        // added only if absent, and adding them forces a team reload.
                        if (!(await _teamDataService.GetTeamAssignByGarrilixTeamId(tempTeam.GarrilixId)).Select(i => i.GarrilixStaffId).Contains(scannedStaff.GarrilixId))
                        {
                            await _teamDataService.InsertTeamAssign(tempTeam, scannedStaff);
                            loadTeam = true;
                        }

                        // Switching the active team is persisted under "active_team_garrilix_Id"
                        // and the team reloads when either membership or the active team changed.
                        if (ActiveTeam?.GarrilixId != tempTeam.GarrilixId)
                        {
                            // The scanned person also becomes the selected team member whenever
                            // the active team switches.
                            this.TeamMemberButtonIsVisible = true;
                            App.activeTeamGarrilixId = tempTeam.GarrilixId.ToString();
                            App.selectedTeamMemberGarrilixId = scannedStaff.GarrilixId.ToString();
                            await App.SetProperties("active_team_garrilix_Id", App.activeTeamGarrilixId, false);

                            loadTeam = true;
                        }

                        if (loadTeam)
                        {
                            await LoadTeam();
                        }
                    }

                    List<int> staffsGarrilixIds = new List<int>
                    {
                        scannedStaff.GarrilixId
                    };
                    // Bookings are fetched only for the scanned person and only for the date
                    // selected in the calendar.
                    var bookings = await _wageDataService.GetWagesByDateAsync(CalendarSelectedDate, staffsGarrilixIds);
                    var wageTypes = await _wageTypeDataService.GetWageTypesAsync();

                    // Only wage types of Kind 0 take part in the open-booking search.
                    List<NortaTro.Data.Entities.WageType> wageTimeTypes = wageTypes.Where(i => i.Kind == 0).ToList();

                    // An open booking has TimeFrom set and TimeTo empty. Among several, the one
                    // with the latest TimeFrom is chosen.
                    var lastWage = bookings.Where(i => i.TimeFrom != null && i.TimeTo == null && wageTimeTypes.Select(j => j.GarrilixId).Contains(i.WageTypeId)).ToList().OrderByDescending(i => i.TimeFrom).ToList().FirstOrDefault();
                    if (lastWage != null)
                    {
                        // An open booking goes straight to its edit flow. Without one, the wages
                        // page opens with the staff record as parameter.
                        var wageModel = await this.PrepareWageModel(lastWage);
                        await this.EditWageButtonClicked(wageModel);
                    }
                    else
                    {
                        await _navigationService.NavigateToAsync<WagesViewModel>(scannedStaff);
                    }
                }
            }
            catch (Exception exception)
            {
                await _logService.WriteLogAsync(exception);
            }
            finally
            {
                // Both flags are cleared on success, early return or exception, so the next tag
                // can be processed.
                MessageReceivedIsBusy = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Navigates to the partial-groups page only when CheckForActiveOrder returns true.
        /// </summary>
        async Task ExecuteNavigateToOrderPartialGroupsButtonClicked()
        {
            bool checkForActiveOrder = await this.CheckForActiveOrder();

            if (checkForActiveOrder)
            {
                await _navigationService.NavigateToAsync<OrderPartialGroupsViewModel>();
            }

        }

        /// <summary>
        /// Builds a URL from a command parameter and opens it with the system browser.
        /// </summary>
        async Task ExecuteOpenDocumentOrderArchiveCommand(object call)
        {
            string orderNumberKeyWord = "{DocumentNumber}";
            string debitorNumberKeyWord = "{DebitorNumber}";
            string archiveCall = call as string;

            // A call containing either placeholder needs an active order; without one nothing is
            // opened. Only {DocumentNumber} is substituted, using the active order's document
            // number.
            if (archiveCall.Contains(orderNumberKeyWord) || archiveCall.Contains(debitorNumberKeyWord))
            {
                bool checkForActiveOrder = await this.CheckForActiveOrder();

                if (checkForActiveOrder)
                {
                    if (archiveCall.Contains(orderNumberKeyWord))
                        archiveCall = archiveCall.Replace(orderNumberKeyWord, ActiveOrderModel.DocumentNumber);

                }
                else {
                    return;
                }
            }



            // The pattern is greedy, so the match runs from "{Base64:" to the last closing brace
            // in the string.
            Regex rx = new Regex(@"{Base64:.*}");
            Match match = rx.Match(archiveCall);
            
            if (match.Success) {
                // The closing brace is cut off and the prefix removed before encoding the rest as
                // UTF-8. For example, "{Base64:ab}" yields "ab", which becomes "YWI=".
                var encodedVal = Encoding.UTF8.GetBytes(match.Value.Substring(0,match.Value.Length-1).Replace(@"{Base64:",""));
                // The whole matched segment, braces included, is replaced by the Base64 text.
                archiveCall = archiveCall.Replace(match.Value,Convert.ToBase64String(encodedVal));

            }
            await Browser.OpenAsync(archiveCall);
        }


        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is given.
        /// </summary>
        private void LogElapsedTime(string title, Stopwatch stopwatch, [CallerMemberName] string callerMemberName = "")
        {
            var ts = stopwatch.Elapsed;
            // Elapsed time is shown as hours, minutes, seconds and hundredths, so 1,234 ms gives
            // "00:00:01.23".
            var elapsedTime = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}.{ts.Milliseconds / 10:00}";
            // Restarting makes the next call measure from this point rather than from the original
            // start.
            stopwatch.Restart();

        }


        /// <summary>
        /// Event-handler signature; it refreshes OfflineModeIsChecked from ConnectionState whenever
        /// it is raised.
        /// </summary>
        void fly(object sender, EventArgs e)
        {

            OfflineModeIsChecked = NortaTro.Models.ConnectionState.AnyOfflineModeIsActive();
        }

    }
}
