/*
 * A view model for editing the subject text of one stored documentation file. InitializeAsync
 * reads the file's id from the navigation data, loads the record, copies it into _docuFile and
 * seeds ImageText from its subject. The save command stores ImageText as the new subject, runs a
 * sync, and returns to the media files view with the updated model. The back button returns to
 * that view without storing anything. ActiveOrder is a header line built from the order values
 * held on App.
 */
using NortaTro.Data.Entities;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using NortaTro.Models;

namespace NortaTro.ViewModels
{
    public class EditDocuFileTextViewModel : ViewModelBase
    {

        private readonly DocuDataService _docuDataService;
        private readonly SyncDataService _syncDataService;

        /// <summary>
        /// Only InitializeAsync assigns this, and only when the record is found. Both the save path
        /// and the back path pass it on as navigation data.
        /// </summary>
        public DocuFileModel _docuFile { get; set; }
        private string orderIdString;
        private string orderName;
        private string orderNumber;
        private string _activeOrder;

        private string _imageText;

        /// <summary>
        /// The expression body builds a new Command on every read of the property, so each binding
        /// gets its own instance.
        /// </summary>
        public ICommand EditTextSaveCommand => new Command(async () => await EditTextSaveAsync());

        public EditDocuFileTextViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService, DocuDataService docuDataService, SyncDataService syncDataService) : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _docuDataService = docuDataService;
            _syncDataService = syncDataService;
        }
        public string ActiveOrder
        {
            get { return _activeOrder; }
            set
            {
                // The equality check skips the change notification when the same value is assigned
                // again.
                if (_activeOrder != value)
                {
                    _activeOrder = value;
                    OnPropertyChanged("ActiveOrder");
                }

            }
        }
        private async Task EditTextSaveAsync()
        {
            if (_docuFile == null)
            {
                return;
            }
            IsBusy = true;
            // Order matters: the title is stored locally first so the following sync can carry it
            // to the server. _docuFile is null unless InitializeAsync found the record, so a save
            // without it returns without storing anything.
            await _docuDataService.UpdateDocuFileSetSubject(_docuFile,ImageText);
            await _syncDataService.SyncToGarrilixMobile();
            // The subject is copied onto the model only after the store and the sync return, so
            // the view it goes back to shows the new text. If either awaited call throws, this
            // line and the navigation never run.
            _docuFile.Subject = ImageText;
            await _navigationService.NavigateToAsync<DocuMediaFilesViewModel>(_docuFile);
            IsBusy = false;
        }

        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            orderIdString = App.activeOrderId;
            orderName = App.activeOrderName;
            orderNumber = App.activeOrderNumber;
            // A null order id is not equal to string.Empty, so it takes this branch. For example,
            // number "123" and name "Bau" give "123: Bau".
            if (orderIdString != string.Empty)
            {
                ActiveOrder = orderNumber + ": " + orderName;
            }
            else
            {
                ActiveOrder = "kein aktiver Auftrag ausgewählt";
            }
                if (navigationData is DocuFileModel)
            {

                DocuFileModel docuFileItem = (DocuFileModel)navigationData;
                // The record is read again from storage by id, so the subject shown is the stored
                // one. The order ids still come from the passed item.
                if (docuFileItem.Id > 0)
                {
                    int id = docuFileItem.Id;
                    DocuFile docu = await _docuDataService.GetDocuFileById(id);
                    // When no record matches, _docuFile and ImageText keep their previous values.
                    if (docu != null)
                    {
                        _docuFile = PrepareDocuFileModel(docu, docuFileItem.OrderId, docuFileItem.GarrilixOrderId);
                        ImageText = docu.Subject;
                      }
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Entity fields are copied one by one; the two order ids come from the caller because they
        /// are not taken from the entity here.
        /// </summary>
        private DocuFileModel PrepareDocuFileModel(DocuFile docuFile, int orderId, int garrilixOrderId)
        {
            DocuFileModel docuFileModel = new DocuFileModel
            {
                Id = docuFile.Id,
                ClientId = docuFile.ClientId,
                GarrilixId = docuFile.GarrilixId,
                OrderId = orderId,
                GarrilixOrderId = garrilixOrderId,
                DocuId = docuFile.DocuId,
                GarrilixDocuId = docuFile.GarrilixDocuId,
                Subject = docuFile.Subject,
                FileName = docuFile.Filename
            };

            return docuFileModel;
        }
        public string ImageText
        {
            set
            {
                if (_imageText != value)
                {
                    _imageText = value;
                    OnPropertyChanged("ImageText");
                }
            }
            get
            {
                return _imageText;
            }
        }
        /// <summary>
        /// Any edited ImageText is dropped, because nothing is stored before navigating.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            await _navigationService.NavigateToAsync<DocuMediaFilesViewModel>(_docuFile);
        }

    }
}
