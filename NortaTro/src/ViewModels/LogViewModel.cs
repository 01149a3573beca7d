/*
 * View model for a log screen that loads log entries from the log service into an observable
 * collection and lets the user delete all of them after a confirmation dialog. Assigning Logs
 * raises a change notification and sets the delete button's enabled state from the new entry
 * count. Both the initial load and the reload after deleting go through that setter. IsBusy is
 * raised while the initial load runs.
 */
using NortaTro.Data.Entities;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    public class LogViewModel : ViewModelBase
    {
        #region Private fields
        /// <summary>
        /// Kept here for the confirmation dialog, besides being passed on to the base constructor.
        /// </summary>
        private IMessageService _messageService;
        private string _activeOrder;
        private ObservableCollection<Log> _logs;
        private bool _deleteLogButtonIsEnabled;
        #endregion

        #region Properties
        /// <summary>
        /// Auftrag
        /// </summary>
        public string ActiveOrder
        {
            get { return _activeOrder; }
            set
            {
                if (_activeOrder != value)
                {
                    _activeOrder = value;
                    OnPropertyChanged(nameof(ActiveOrder));
                }
            }
        }

        public ObservableCollection<Log> Logs
        {
            get { return _logs; }
            set
            {
                _logs = value;
                OnPropertyChanged(nameof(Logs));

                // For example, three entries enable the delete button and an empty list disables
                // it.
                if (Logs.Count > 0)
                {
                    DeleteLogButtonIsEnabled = true;
                }
                else
                {
                    DeleteLogButtonIsEnabled = false;
                }
            }
        }

        #region Button Clicked
        public bool DeleteLogButtonIsEnabled
        {
            get { return _deleteLogButtonIsEnabled; }
            set
            {
                _deleteLogButtonIsEnabled = value;
                OnPropertyChanged(nameof(DeleteLogButtonIsEnabled));
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The expression body builds a new Command on each read, and its async lambda awaits the
        /// delete handler.
        /// </summary>
        public ICommand DeleteLogButtonClickedCommand => new Command(async () => await ExecuteDeleteLogButtonClickedCommand());
        public LogViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService) : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _messageService = messageService;
        }

        #region Methods
        public async override Task InitializeAsync(object navigationData)
        {
            IsBusy = true;

            await base.InitializeAsync(navigationData);

            var logs = await _logService.GetLogs();

            // A new collection replaces the whole list, so the setter notifies the view and
            // recomputes the button state.
            Logs = new ObservableCollection<Log>(logs);
            IsBusy = false;
        }

        private async Task ExecuteDeleteLogButtonClickedCommand()
        {
            // Nothing is deleted or reloaded unless the dialog returns true.
            if (await _messageService.ShowMessage("Löschen", "Alle Log-Einträge löschen?", "Ja", "Nein"))
            {
                await _logService.DeleteLog();

                // The list is read back from the service rather than cleared locally, so it shows
                // whatever the service still holds.
                var logs = await _logService.GetLogs();

                Logs = new ObservableCollection<Log>(logs);    
            }
        }

        /// <summary>
        /// Behandlung Backbutton
        /// </summary>
        public async override Task BackButtonPressed()
        {
            // Vorherige Seite ist die Einstellungsseite
            await _navigationService.NavigateToAsync<SettingsViewModel>();
        }
        #endregion
    }
}
