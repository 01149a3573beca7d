/*
 * Stores the PDF file path passed as navigation data in PdfPath for the view to show.
 */
using System.Threading.Tasks;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Shows a PDF report inside the app; the navigation parameter is the file's path.
    /// </summary>
    public class DocumentPdfViewModel : ViewModelBase
    {
        public DocumentPdfViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
        }

        private string _pdfPath;
        public string PdfPath
        {
            get => _pdfPath;
            set => SetProperty(ref _pdfPath, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Navigation data that is not a string sets PdfPath to null.
            PdfPath = navigationData as string;
            return base.InitializeAsync(navigationData);
        }
    }
}
