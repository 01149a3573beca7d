using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// The main screen's view model as far as the start and the login name it: a ViewModelBase
    /// that NavigationService navigates to. Its view (MainView) is not in the build yet, so that
    /// navigation ends in NavigationService's "Cannot locate page type" error.
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        public MainViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
        }
    }
}
