/*
 * Builds and sends an email for a document of the active order. InitializeAsync takes an
 * EmailModel as navigation data and reads profile settings. For a proof of performance, delivery
 * note or documentation record, it renders a PDF through TransferCreatePdf and then fills subject,
 * body and footer from templates via PrepareEmailText. It also collects candidate addresses into
 * OrderContacts. The autocomplete commands fill EmailRecipients and EmailRecipientsCC, from typed
 * text checked by IsValidMailAddress or from picked items. SendEmailAsync takes the editor's HTML,
 * joins the addresses, passes NewEmail to EmailDataService and then leaves through
 * BackButtonPressed, which routes by BaseDocumentType.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Formatting;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.Data.Entities;
using NortaTro.Services;
using NortaTro.Services.Data.Transfer;
using NortaTro.Services.Database;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using Newtonsoft.Json;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using System.Net.Mail;
using System.IO;

namespace NortaTro.ViewModels
{
    public class NewEmailViewModel : ViewModelBase {

        /// <summary>
        /// Copied from App in InitializeAsync. orderNumber is also a folder segment of the
        /// signature path checked in PrepareProofOfPerformanceModel.
        /// </summary>
        private string orderIdString;
        private string orderName;
        private string orderNumber;
        /// <summary>
        /// Both address lists start empty. Their getters recreate them if they are set to null, so
        /// callers can add to them without a null check.
        /// </summary>
        private ObservableCollection<AddressComObjectModel> _emailRecipients = new ObservableCollection<AddressComObjectModel>();
        private ObservableCollection<AddressComObjectModel> _emailRecipientsCC = new ObservableCollection<AddressComObjectModel>();

        /// <summary>
        /// Set near the end of InitializeAsync only when the navigation data is an EmailModel.
        /// SendEmailAsync and BackButtonPressed read it.
        /// </summary>
        private EmailModel _newEmail;
        private OrderModel _activeOrderModel;
        private string _activeOrder;
        /// <summary>
        /// True when the PDF goes along as an attachment and false when the body carries a download
        /// link instead. SendEmailAsync combines it with AttachmentName to decide whether to warn.
        /// </summary>
        private bool _attachmentTextIsVisible;
        private string _emailSenderAddress;
        /// <summary>
        /// Suggested addresses for the recipient pickers. For delivery notes and proofs it is
        /// rebuilt from debitor and order member email objects; for documentation it is added to
        /// from the address assigns.
        /// </summary>
        private ObservableCollection<AddressComObjectModel> _orderContacts;
        private RichTextSource _emailBodySource;

        /// <summary>
        /// Declared with new, so it hides an inherited member of the same name; InitializeAsync
        /// reads App.activeOrderId and not this property.
        /// </summary>
        public new string activeOrderId { get; set; }
        public EmailModel NewEmail {
            get => _newEmail;
            set {
                _newEmail = value;
                OnPropertyChanged(nameof(NewEmail));
            }

        }

        public OrderModel ActiveOrderModel {
            get => _activeOrderModel;
            set {
                _activeOrderModel = value;
                OnPropertyChanged(nameof(ActiveOrderModel));
            }
        }


        public string ActiveOrder {
            get => _activeOrder;
            set {
                if (_activeOrder != value) {
                    _activeOrder = value;
                    OnPropertyChanged(nameof(ActiveOrder));
                }
            }
        }

        
        public bool AttachmentTextIsVisible
        {
            get => _attachmentTextIsVisible;
            set
            {
                _attachmentTextIsVisible = value;
                OnPropertyChanged(nameof(AttachmentTextIsVisible));
            }
        }

        public string EmailSenderAddress
        {
            get => _emailSenderAddress;
            set
            {
                if (_emailSenderAddress != value)
                {
                    _emailSenderAddress = value;
                    OnPropertyChanged(nameof(EmailSenderAddress));
                }
            }
        }

        public ObservableCollection<AddressComObjectModel> OrderContacts
        {
            get => _orderContacts;
            set {
                if (_orderContacts != value) {
                    _orderContacts = value;
                    OnPropertyChanged(nameof(OrderContacts));
                }
            }
        }

        /// <summary>
        /// Adding items to the returned collection raises CollectionChanged on the collection
        /// itself. PropertyChanged fires only when a different collection instance is assigned.
        /// </summary>
        public ObservableCollection<AddressComObjectModel> EmailRecipients {
          get
          {
            if (_emailRecipients == null)
              _emailRecipients = new ObservableCollection<AddressComObjectModel>();
            return _emailRecipients; 
          }
          set 
          {
            if (_emailRecipients != value)
            {
              _emailRecipients = value;
              OnPropertyChanged(nameof(EmailRecipients));
            }
          } 
        }

        public ObservableCollection<AddressComObjectModel> EmailRecipientsCC {
          get
          {
            if (_emailRecipientsCC == null)
              _emailRecipientsCC = new ObservableCollection<AddressComObjectModel>();
            return _emailRecipientsCC; 
          }
          set 
          {
            if (_emailRecipientsCC != value)
            {
              _emailRecipientsCC = value;
              OnPropertyChanged(nameof(EmailRecipientsCC));
            }
          } 
        }


        /// <summary>
        /// Rich text editor content, created from NewEmail.Body at the end of InitializeAsync. When
        /// sending, the body is read back from the editor control, not from this property.
        /// </summary>
        public RichTextSource EmailBodySource
        {
          get => _emailBodySource;
          set
          {
            _emailBodySource = value;
            OnPropertyChanged(nameof(EmailBodySource));
          }
        }

        /// <summary>
        /// Set to 5000000 in InitializeAsync. A PDF whose DocumentReportSize is strictly greater is
        /// linked, not attached. For example 6000000 gives a link, while exactly 5000000 still
        /// gives an attachment.
        /// </summary>
        public int SizeThresholdByte { get; set; }

        /// <summary>
        /// Returns a new Command on every read. The command parameter must be the
        /// RadRichTextEditor, because SendEmailAsync casts it to read the HTML body.
        /// </summary>
        public ICommand SendEmailCommand => new Command(async e => await SendEmailAsync(e));
        private MobileProfileDataService _mobileProfileDataService { get; }
        private GetOrderDataService _getOrderDataService { get; }
        private ProofOfPerformanceDataService _proofOfPerformanceDataService { get; }
        private TransferCreatePdf _transferCreatePdf { get; }
        private DeliveryNoteDataService _deliveryNoteDataService { get; }
        private DocuDataService _docuDataService { get; }
        private ComObjectDataService _comObjectDataService { get; }
        private EmailDataService _emailDataService { get; }
        private IDbService _dbService { get; }

        /// <summary>
        /// The shared services go to the base class; the document, PDF, contact, email and database
        /// services are kept here for InitializeAsync and SendEmailAsync.
        /// </summary>
        public NewEmailViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
          MobileProfileDataService mobileProfileDataService, GetOrderDataService getOrderDataService, ProofOfPerformanceDataService proofOfPerformanceDataService,
          TransferCreatePdf transferCreatePdf, DeliveryNoteDataService deliveryNoteDataService, DocuDataService docuDataService, ComObjectDataService comObjectDataService,
          EmailDataService emailDataService, IDbService dbService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
          {
            _getOrderDataService = getOrderDataService;
            _mobileProfileDataService = mobileProfileDataService;
            _proofOfPerformanceDataService = proofOfPerformanceDataService;
            _transferCreatePdf = transferCreatePdf;
            _deliveryNoteDataService = deliveryNoteDataService;
            _docuDataService = docuDataService;
            _comObjectDataService = comObjectDataService;
            _emailDataService = emailDataService;
            _dbService = dbService;
        }

        /// <summary>
        /// IsBusy stays true while the email is prepared. Everything after the navigation data
        /// check runs inside a try, so failures there are logged and IsBusy is still cleared at the
        /// end.
        /// </summary>
        public override async Task InitializeAsync(object navigationData) {
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            SizeThresholdByte = 5000000;
            orderIdString = App.activeOrderId;
            orderName = App.activeOrderName;
            orderNumber = App.activeOrderNumber;

            // The sender comes from the profile setting. If EmailSenderAddressFromStaff converts
            // to true, it is replaced by the text "lt. Benutzer", which has no '@', so
            // emailModel.Sender later becomes an empty string.
            EmailSenderAddress = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSenderAddress);
            var emailSenderAddressFromStaff = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSenderAddressFromStaff);
            if (!string.IsNullOrEmpty(emailSenderAddressFromStaff))
            {
              bool senderFromStaff = (bool)_string2boolConverter.Convert(emailSenderAddressFromStaff, null, null, null);
              if (senderFromStaff)
                EmailSenderAddress = "lt. Benutzer";
            }
            

            // With a non-empty order id, the header shows "number: name", for example "4711:
            // Name". Otherwise it shows a fixed German notice.
            if (orderIdString != string.Empty) {
                ActiveOrder = orderNumber + ": " + orderName;
            }
            else {
                ActiveOrder = "kein aktiver Auftrag ausgewählt";
            }

            Name = App.staffNumber + " " + App.staffName;

            // Only an EmailModel starts the email preparation. With any other navigation data,
            // NewEmail stays null, and BackButtonPressed then goes to the root page.
            if (navigationData is EmailModel) {
                try {
                    var emailModel = navigationData as EmailModel;
                    var fileUrl = string.Empty;
                    var documentType = string.Empty;
                    var documentNumber = string.Empty;
                    string bodyArticle = string.Empty;
                    var orderToDocument = new Order();
                    // The id is captured before the document branches overwrite
                    // emailModel.BaseDocumentId with the document's GarrilixId.
                    var recordGarrilixId = emailModel.BaseDocumentId;
                    if (!string.IsNullOrEmpty(App.activeOrderId))
                    {
                      // ActiveOrderModel is loaded only when an active order id exists.
                      // PrepareEmailText reads its Subject and Name1 for the [OrderSubject] and
                      // [OrderName1] placeholders.
                      ActiveOrderModel = await _getOrderDataService.GetOrderModelByGarrilixId(Convert.ToInt32(App.activeOrderId));
                    }
                    
                    // The debitor defaults to the active order's debitor. Each document branch
                    // replaces it with the document's own debitor before the contact lookup
                    // further down.
                    var debitorId = ActiveOrderModel?.DebitorId;
                    emailModel.ClientId = _clientId;
                    emailModel.StaffId = _garrilixStaffId;
                    var senderAddress = EmailSenderAddress;
                    // The profile sender is kept only if it contains '@'; otherwise the model gets
                    // an empty sender.
                    if (senderAddress.Contains('@')) {
                        emailModel.Sender = EmailSenderAddress;
                    }
                    else {
                        emailModel.Sender = "";
                    }
                    // The subject template for mails without a document. Each document branch
                    // replaces the subject when its record is found, using the EmailSubject
                    // template instead.
                    var emailTemplateSubjectWithoutDocument = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSubjectWithoutDocument);
                    emailModel.Subject = PrepareEmailText(emailTemplateSubjectWithoutDocument,string.Empty, string.Empty, DateTime.Now, string.Empty);

                    var docu = new Docu();
                    // The date starts as now and becomes the document date when the record has
                    // one. It fills the [DocumentDate] placeholder.
                    var date = DateTime.Now;

                    // Document handling runs only when the model names a base document. Otherwise
                    // only the default subject and the footer are built.
                    if (recordGarrilixId != null) {
                        var id = Convert.ToInt32(recordGarrilixId);
                        var documentFile = new DocumentFileModel();

                        // A proof of performance is turned into a model by
                        // PrepareProofOfPerformanceModel, which also sets IsSigned, before it is
                        // rendered to PDF.
                        if (emailModel.BaseDocumentType == BaseDocumentType.ProofOfPerformance) {
                            documentType = "Regiebericht";
                            var pop = await _proofOfPerformanceDataService.GetProofOfPerformanceByGarrilixIdAsync(id);
                            if (pop != null) {
                                var popModel = PrepareProofOfPerformanceModel(pop);

                                if (popModel.Date.HasValue)
                                    date = Convert.ToDateTime(popModel.Date);

                                emailModel.BaseDocumentId = popModel.GarrilixId;
                                emailModel.AddressId = popModel.DebitorId;
                                documentFile = await _transferCreatePdf.CreateNewPdf<ProofOfPerformanceModel>(popModel, true, false, true);
                                if (documentFile != null && string.IsNullOrEmpty(documentFile.ErrorMessage)) {
                                    // Below or at the threshold, fileUrl stays empty, so the
                                    // attachment body is chosen later. Above it, the file name is
                                    // used as the link target.
                                    if (documentFile.DocumentReportSize > SizeThresholdByte) {
                                        fileUrl = documentFile.Filename;
                                    }
                                }
                                else
                                {
                                  // Reached when CreateNewPdf returns null or reports an
                                  // ErrorMessage. The alert is shown and BackButtonPressed
                                  // navigates by the document type set on the model.
                                  await _dialogService.ShowAlertAsync("Anhang konnte nicht erstellt werden.", "Email versenden", "OK");
                                  await BackButtonPressed();
                                }
                                orderToDocument = await _getOrderDataService.GetOrderByGarrilixIdAsync(popModel.GarrilixOrderId);
                                documentNumber = popModel.DocumentNumber;
                                debitorId = popModel.DebitorId;
                                // The German article goes into the default body sentence. The link
                                // fallback turns "den" into "Der" by character replacement.
                                bodyArticle = "den";
                                var emailTemplateSubject = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSubject);
                                emailModel.Subject = PrepareEmailText(emailTemplateSubject, documentType, documentNumber, date, string.Empty);
                            }
                        }
                        else if (emailModel.BaseDocumentType == BaseDocumentType.DeliveryNote) {
                            documentType = "Lieferschein";
                            var delNote = await _deliveryNoteDataService.GetDeliveryNoteByGarrilixId(id);
                            if (delNote != null) {
                                // A delivery note is converted with the active order number and
                                // the email data service, not with a local helper like the proof
                                // branch.
                                var delNoteModel = await new DeliveryNoteModel().ConvertFromEntity(delNote, App.activeOrderNumber, _emailDataService); 

                                if (delNoteModel.Date.HasValue)
                                    date = Convert.ToDateTime(delNoteModel.Date);

                                emailModel.BaseDocumentId = delNoteModel.GarrilixId;
                                emailModel.AddressId = delNoteModel.DebitorId;
                                documentFile = await _transferCreatePdf.CreateNewPdf<DeliveryNoteModel>(delNoteModel, true, false, true);
                                if (documentFile != null && string.IsNullOrEmpty(documentFile.ErrorMessage)) {
                                    if (documentFile.DocumentReportSize > SizeThresholdByte) {
                                        fileUrl = documentFile.Filename;
                                    }
                                }
                                else
                                {
                                  await _dialogService.ShowAlertAsync("Anhang konnte nicht erstellt werden.", "Email versenden", "OK");
                                  await BackButtonPressed();
                                }
                                orderToDocument = await _getOrderDataService.GetOrderByGarrilixIdAsync(delNoteModel.GarrilixOrderId);
                                documentNumber = delNoteModel.DocumentNumber;
                                debitorId = delNote.DebitorId;
                                bodyArticle = "den";
                                var emailTemplateSubject = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSubject);
                                emailModel.Subject = PrepareEmailText(emailTemplateSubject,documentType, documentNumber, date, string.Empty);
                            }
                        }
                        else if (emailModel.BaseDocumentType == BaseDocumentType.Documentation) {
                            // A documentation record is looked up by the local DocuId, not by the
                            // captured GarrilixId.
                            documentType = "Dokumentation";
                            docu = await _docuDataService.GetDocuById(emailModel.DocuId);
                            if (docu != null) {
                                var docuListModel = new DocuListModel { GarrilixId = docu.GarrilixId, Id = docu.Id };

                                if (docu.Created.HasValue) 
                                    date = Convert.ToDateTime(docu.Created);

                                var type = await _docuDataService.GetDocuTypeByGarrilixIdAsync(docu.GarrilixDocuTypeId);
                                var docuTypeName = string.Empty;
                                // The type name is used only when the docu subject does not
                                // already contain it, so [DocumentType-Subject] does not repeat
                                // it. For example, a subject "Foto Keller" with type "Foto" gives
                                // an empty docuTypeName.
                                if (type != null && !docu.Subject.Contains(type.Name))
                                  docuTypeName = type.Name;

                                emailModel.BaseDocumentId = docu.GarrilixId;
                                documentFile = await _transferCreatePdf.CreateNewPdf<DocuListModel>(docuListModel, false, false, true);
                                if (documentFile != null && string.IsNullOrEmpty(documentFile.ErrorMessage)) {
                                    if (documentFile.DocumentReportSize > SizeThresholdByte) {
                                        fileUrl = documentFile.Filename;
                                    }
                                    if (!string.IsNullOrEmpty(documentFile.Filename)) {
                                        // The document number is taken from the PDF file name: the
                                        // last '/' segment with ".pdf" removed. For example,
                                        // "a/b/Doc_12.pdf" gives "Doc_12".
                                        documentNumber = documentFile.Filename.Split('/').LastOrDefault().Replace(".pdf", "");
                                    } 
                                }
                                else
                                {
                                  await _dialogService.ShowAlertAsync("Anhang konnte nicht erstellt werden.", "Email versenden", "OK");
                                  await BackButtonPressed();
                                }
                                orderToDocument = await _getOrderDataService.GetOrderByGarrilixIdAsync(docu.GarrilixOrderId);
                                // The debitor comes from the documentation's order and is null
                                // when that order is not found. It does not affect contacts,
                                // because the debitor lookup below runs only for delivery notes
                                // and proofs.
                                debitorId = orderToDocument?.DebitorId;
                                bodyArticle = "die";
                                var emailTemplateSubject = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSubject);
                                // docu.Subject is passed as docuSubject, so a
                                // [DocumentType-Subject] placeholder becomes "type - subject" or
                                // just the subject.
                                emailModel.Subject = PrepareEmailText(emailTemplateSubject, docuTypeName, documentNumber, date, string.Empty, docu.Subject);
                            }

                        }
                        
                        if (!string.IsNullOrEmpty(fileUrl)) {
                            AttachmentTextIsVisible = false;
                            // The anchor is used only in the fallback sentence. A configured link
                            // template gets the bare fileUrl through [DownloadLink].
                            var downloadLink = "<a href=" + fileUrl + "> PDF herunterladen </a>";
                            var emailTemplateWithLink = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailTextWithLink);
                            if (string.IsNullOrEmpty(emailTemplateWithLink))
                            {
                              // The article is adapted by character swaps. "den" becomes "Den" and
                              // then "Der". "die" becomes "Die" and has no 'n' to swap.
                              emailModel.Body = bodyArticle.Replace('d', 'D').Replace('n', 'r') + " " + emailModel.Subject + " ist unter dem folgenden Link abrufbar:<p>" + downloadLink + "</p>";
                            }
                            else
                            {
                              emailModel.Body = PrepareEmailText(emailTemplateWithLink, documentType, documentNumber, date, fileUrl);
                            }
                        }
                        else {
                            // Attachment mode. SendEmailAsync later refuses to send if
                            // AttachmentName is empty while this flag is true.
                            AttachmentTextIsVisible = true;
                            var emailTemplateWithAttachment = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailTextWithAttachment);
                            if (string.IsNullOrEmpty(emailTemplateWithAttachment))
                            {
                              // The fallback sentence uses the article and the subject already
                              // built, for example "Im Anhang senden wir Ihnen den <subject> zu."
                              emailModel.Body = "Im Anhang senden wir Ihnen " + bodyArticle + " " + emailModel.Subject + " zu.";
                              // The order number clause is added only when the document's order
                              // was found with a positive GarrilixId. It is inserted by replacing the
                              // trailing " zu." of the fixed German sentence.
                              if (orderToDocument != null && orderToDocument.GarrilixId > 0) {
                                  emailModel.Body = emailModel.Body.Replace(" zu.", " zum Auftrag Nr. " + orderToDocument.DocumentNumber + " zu.");
                              }
                            }
                            else
                            {
                              emailModel.Body = PrepareEmailText(emailTemplateWithAttachment, documentType, documentNumber, date, string.Empty);
                            }
                            
                        }

                        // Set after both body branches. It stays on the model even in link mode.
                        emailModel.AttachmentName = documentFile.GarrilixFileName;
                    }
                    // The footer is appended whenever the profile defines one, including mails
                    // without a document. The same placeholders apply, with an empty download
                    // link.
                    var emailTemplateFooter = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailTextFooter);
                    if (!string.IsNullOrEmpty(emailTemplateFooter))
                    {
                      emailModel.Body += PrepareEmailText(emailTemplateFooter, documentType, documentNumber, date, string.Empty);
                    }

                    // The CC list and the contacts start empty. The recipients are taken directly
                    // from the collection carried by the navigated EmailModel.
                    EmailRecipientsCC = new ObservableCollection<AddressComObjectModel>();
                    OrderContacts = new ObservableCollection<AddressComObjectModel>();
                    EmailRecipients = emailModel.EmailRecipientsAddressComObjectModels;
             
                    

                    // Debitor contacts are gathered only for delivery notes and proofs with a
                    // positive debitor id.
                    if ((emailModel.BaseDocumentType == BaseDocumentType.DeliveryNote || emailModel.BaseDocumentType == BaseDocumentType.ProofOfPerformance) && debitorId != null && debitorId > 0) {
                        var orderContactsList = new List<AddressComObjectModel>();
                        // Only com objects with ComTypeId 5 are converted into contacts; all other
                        // types are skipped.
                        var comObjectsList = await _comObjectDataService.GetComObjectsForAddress(Convert.ToInt32(debitorId));
                        if (comObjectsList.Count > 0) {
                            // SysComType rows are loaded once before the loop and passed to every
                            // conversion, instead of being queried per object.
                            var allSysComTypes = await _dbService.GetDbTable<SysComType>();
                            foreach (var comObject in comObjectsList) {
                                  if (comObject.ComTypeId == 5)
                                  {
                                    var comType = await _comObjectDataService.GetComTypeByGarrilixIdAsync(comObject.ComTypeId);
                                    var addressComObjectModel = new AddressComObjectModel().ConvertFromEntity(comObject, comType, allSysComTypes);
                                    orderContactsList.Add(addressComObjectModel);
                                  }
                            }
                        }
                        // The document's order id is used, or 0 when no order was found for the
                        // document.
                        var orderMemberComObjectList = await _comObjectDataService.GetEmailComObjectsForOrderMembers(orderToDocument?.GarrilixId ?? 0);
                        if (orderMemberComObjectList != null && orderMemberComObjectList.Count > 0) {
                            foreach (var memberComObj in orderMemberComObjectList) {
                                // Order member email objects are merged in unless one with the
                                // same GarrilixId is already listed, so a contact appears once. The
                                // result is sorted by address value.
                                if (!orderContactsList
                                    .Where(i => i.GarrilixId == memberComObj.GarrilixId)
                                    .Any()) {
                                      orderContactsList.Add(memberComObj);
                                }
                            }
                        }
                          // OrderContacts is replaced only in this branch. Sorting is by the
                          // address Value.
                          OrderContacts = new ObservableCollection<AddressComObjectModel>(orderContactsList.OrderBy(i => i.Value));
                    }
                    // For documentation, email objects from the docu's address assigns become
                    // contacts unless their Id is already among the recipients. Duplicates inside
                    // OrderContacts are not filtered here.
                    if (emailModel.BaseDocumentType == BaseDocumentType.Documentation) {

                        var docuAddressAssigns = await _docuDataService.GetDocuAddressAssignsByDocuLocalIdAsync(emailModel.DocuId);

                        foreach (var addr in docuAddressAssigns)
                        {
                          foreach (var comObj in addr.EmailComObjects) {
                              if (!EmailRecipients.Select(i=>i.Id).ToList().Contains(comObj.Id)) {
                                  OrderContacts.Add(comObj);
                              }
                          }

                          
                        }
                    }

                    // NewEmail is assigned only after subject, body and contacts are complete, so
                    // the binding sees the finished model at once.
                    NewEmail = emailModel;

                    // An empty body becomes an empty paragraph, so RichTextSource.FromString
                    // always receives HTML.
                    if (string.IsNullOrEmpty(NewEmail.Body)) {
                        NewEmail.Body = "<p></p>";
                    }

                    EmailBodySource = RichTextSource.FromString(NewEmail.Body);
                }
                catch (Exception ex) {
                    // Any failure during preparation is logged only. Properties already set keep
                    // their partial values, and NewEmail stays unset if the failure came before it
                    // was assigned.
                    await _logService.WriteLogAsync(ex, @"C:\TFS_Projects\GarrilixMobilApp\NortaTro\ViewModels\NewEmailViewModel.cs", "InitializeAsync");
                }
            }
            IsBusy = false;
        }


        /// <summary>
        /// Placeholders are replaced in a fixed order, and the order matters.
        /// [DocumentType-Subject] is resolved before [DocumentType], so when docuSubject is empty
        /// it is first rewritten to [DocumentType] and then filled. For example, type "Foto" with
        /// subject "Keller" gives "Foto - Keller", an empty type gives "Keller", and an empty
        /// subject gives "Foto".
        /// </summary>
        private string PrepareEmailText(string template, string documentType, string documentNumber, DateTime documentDate, string downloadLink, string docuSubject = "")
        {
          // Each placeholder is replaced at every occurrence by String.Replace. Placeholders the
          // template does not use are left alone.
          if (template.Contains("[DocumentNumber]")) {
                      template = template.Replace("[DocumentNumber]", documentNumber);
                  }
                  if (template.Contains("[DocumentType-Subject]")) {
                      if (string.IsNullOrEmpty(docuSubject)) {
                          template = template.Replace("[DocumentType-Subject]", "[DocumentType]");
                      }
                      else {
                          if (string.IsNullOrEmpty(documentType))
                          {
                            template = template.Replace("[DocumentType-Subject]", docuSubject);
                          }
                          else
                          {
                            template = template.Replace("[DocumentType-Subject]", documentType + " - " + docuSubject);
                          }
                          
                      }
                  }
                  if (template.Contains("[DocumentType]")) {
                      template = template.Replace("[DocumentType]", documentType);
                  }
                  if (template.Contains("[DocumentDate]")) {
                      // Formatted as two-digit day, two-digit month and four-digit year, separated
                      // by dots.
                      template = template.Replace("[DocumentDate]", documentDate.ToString("dd.MM.yyyy"));
                  }
                  if (template.Contains("[DownloadLink]")) 
                  {
                      template = template.Replace("[DownloadLink]", downloadLink);
                  }
                  if (template.Contains("[StaffName]")) 
                  {
                      template = template.Replace("[StaffName]", App.staffName);
                  }
                  if (template.Contains("[OrderNumber]")) 
                  {
                      template = template.Replace("[OrderNumber]", App.activeOrderNumber);
                  }
                  if (template.Contains("[OrderSubject]")) 
                  {
                      // Without an active order model the value is null, and String.Replace with a
                      // null replacement removes the placeholder.
                      template = template.Replace("[OrderSubject]", ActiveOrderModel?.Subject);
                  }
                  if (template.Contains("[OrderName1]")) 
                  {
                      template = template.Replace("[OrderName1]", ActiveOrderModel?.Name1);
                  }
                  
                  return template;
        }
    
        /// <summary>
        /// Copies every field of the proof entity into a new model, then works out IsSigned, which
        /// the PDF rendering receives with the model.
        /// </summary>
        private ProofOfPerformanceModel PrepareProofOfPerformanceModel(ProofOfPerformance pop) {
            var popModel = new ProofOfPerformanceModel();

            popModel.Id = pop.Id;
            popModel.GarrilixId = pop.GarrilixId;
            popModel.ClientId = pop.ClientId;
            popModel.ForeignId = pop.ForeignId;
            popModel.DocumentNumber = pop.DocumentNumber;
            popModel.DebitorId = pop.DebitorId;
            popModel.OrderId = pop.OrderId;
            popModel.GarrilixOrderId = pop.GarrilixOrderId;
            popModel.Name1 = pop.Name1;
            popModel.Name2 = pop.Name2;
            popModel.Name3 = pop.Name3;
            popModel.Street = pop.Street;
            popModel.Location = pop.Location;
            popModel.ZipCode = pop.ZipCode;
            popModel.CountryId = pop.CountryId;
            popModel.AddressInfo = pop.AddressInfo;
            popModel.Subject = pop.Subject;
            popModel.HeaderText = pop.HeaderText;
            popModel.FooterText = pop.FooterText;
            popModel.Date = pop.Date;
            popModel.State = pop.State;
            popModel.DepartmentId = pop.DepartmentId;
            popModel.CostCenterId = pop.CostCenterId;
            popModel.AddressDeliveryId = pop.AddressDeliveryId;
            popModel.AddressDeliveryName1 = pop.AddressDeliveryName1;
            popModel.AddressDeliveryName2 = pop.AddressDeliveryName2;
            popModel.AddressDeliveryName3 = pop.AddressDeliveryName3;
            popModel.AddressDeliveryStreet = pop.AddressDeliveryStreet;
            popModel.AddressDeliveryLocation = pop.AddressDeliveryLocation;
            popModel.AddressDeliveryZipCode = pop.AddressDeliveryZipCode;
            popModel.AddressDeliveryCountryId = pop.AddressDeliveryCountryId;
            popModel.AddressDeliveryAddressInfo = pop.AddressDeliveryAddressInfo;
            popModel.Visible = pop.Visible;
            popModel.Valid = pop.Valid;
            popModel.Deleted = pop.Deleted;
            popModel.CreateUserId = pop.CreateUserId;
            popModel.CreateGarrilixUserId = pop.CreateGarrilixUserId;
            popModel.ModUserId = pop.ModUserId;
            popModel.Created = pop.Created;
            popModel.ModTime = pop.ModTime;
            popModel.ModGarrilixUserId = pop.ModGarrilixUserId;

            // The local root folder comes from the platform's IFileHelper registered with
            // DependencyService.
            var rootPath = DependencyService.Get<IFileHelper>().GetLocalPath();
            var signatureFilename = popModel.DocumentNumber + "_Signature.jpg";

            // The model counts as signed when the signature JPEG exists at
            // root/clientId/orderNumber/ProofsOfPerformance/DocumentNumber/<DocumentNumber>_Signature.jpg,
            // or when State is 1.
            if (File.Exists(Path.Combine(Path.Combine(new string[] { rootPath, _clientId.ToString(), orderNumber, "ProofsOfPerformance", popModel.DocumentNumber }), signatureFilename)) || popModel.IsSigned || popModel.State == 1) {
                popModel.IsSigned = true;
            }
            else {
                popModel.IsSigned = false;
            }
            return popModel;
        }

        /// <summary>
        /// The command parameter is the rich text editor. The current HTML is read from it, because
        /// edits are not written back to NewEmail.Body by binding.
        /// </summary>
        private async Task SendEmailAsync(object e) {
          // In attachment mode with no attachment name, only a warning is shown and nothing is
          // sent.
          if (AttachmentTextIsVisible && string.IsNullOrEmpty(NewEmail.AttachmentName))
          {
            await _dialogService.ShowAlertAsync("Anhang ist leer.", "Warnung", "OK");
          }
          else
          {
            IsBusy = true;
            var result = new TransferResult();
            var rte = e as RadRichTextEditor;
            NewEmail.Body = await rte.GetHtmlAsync();
            // modelToSet is the same object as NewEmail, so recipient and CC changes show up on
            // NewEmail too.
            EmailModel modelToSet = NewEmail;
            // With no recipients, sending stops with an alert. One recipient gives its Value.
            // Several are joined, so values "A" and "B" become "A; B".
            if (EmailRecipients.Count == 0)
            {
              await _dialogService.ShowAlertAsync("Empfängeradresse muss eingegeben werden.", "Email", "OK");
              IsBusy = false;
              return;
            }
            else if (EmailRecipients.Count == 1)
            {
              modelToSet.Recipient = EmailRecipients.FirstOrDefault().Value;
            }
            else
            {
              modelToSet.Recipient = string.Join("; ", EmailRecipients.Select(i => i.Value).ToList());
            }
            
            // cc is written only when at least one CC exists. With none, the model keeps whatever
            // cc it came with.
            if (EmailRecipientsCC.Count == 1)
            {
              modelToSet.cc = EmailRecipientsCC.FirstOrDefault().Value;
            }
            else if (EmailRecipientsCC.Count > 1)
            {
              modelToSet.cc = string.Join("; ", EmailRecipientsCC.Select(i => i.Value).ToList());
            }
            
            // The model is handed over and the view leaves through BackButtonPressed. IsBusy is
            // cleared only after navigation completes.
            await _emailDataService.SendEmail(modelToSet);
            await BackButtonPressed();
            IsBusy = false;
          }
        }

        /// <summary>
        /// Leaves according to the document type of NewEmail. Without a prepared email, or for any
        /// other type, it goes to the root page.
        /// </summary>
        public override async Task BackButtonPressed() {
            if (NewEmail == null) {
                await _navigationService.NavigateToRootAsync();
            }
            else
            {
              if (NewEmail.BaseDocumentType == BaseDocumentType.DeliveryNote)
              {
                // Delivery notes return to the material record screen with the Back parameter.
                await _navigationService.NavigateToAsync<MaterialRecordViewModel>((int)NavigationParameterEnum.Back);
              }
              else if (NewEmail.BaseDocumentType == BaseDocumentType.ProofOfPerformance)
              {
                await _navigationService.NavigateToAsync<ProofOfPerformanceViewModel>();
              }
              else if (NewEmail.BaseDocumentType == BaseDocumentType.Documentation)
              {
                await _navigationService.NavigateToAsync<DocuViewModel>();
              }
              else
              {
                await _navigationService.NavigateToRootAsync();
              }
            }
        }

        /// <summary>
        /// Bound to the unfocus of an SfAutoComplete. The event args must be FocusEventArgs whose
        /// VisualElement is that control, or the casts throw.
        /// </summary>
        public ICommand RecipientsEntryUnfocusedCommand => new Command((object e) => ExecuteRecipientsEntryUnfocusedCommand(e));

        public void ExecuteRecipientsEntryUnfocusedCommand(object e)
        {
          var autoComplete = (Syncfusion.SfAutoComplete.XForms.SfAutoComplete)((FocusEventArgs)e).VisualElement;
          if (!string.IsNullOrEmpty(autoComplete.Text))
          {
            // The entry may hold several addresses separated by ';'. Each one is normalized and
            // checked on its own, and invalid ones are dropped without a message.
            var typedAddresses = autoComplete.Text.Split(';').ToList();
            foreach (var typedAddress in typedAddresses)
            {
              var validMail = typedAddress;
              // Only lowercase umlauts and ß are rewritten, and all whitespace is removed. For
              // example, " Jö rg" becomes "Joerg".
              validMail = validMail.Replace("ä", "ae");
              validMail = validMail.Replace("ö", "oe");
              validMail = validMail.Replace("ü", "ue");
              validMail = validMail.Replace("ß", "ss");
              validMail = Regex.Replace(validMail, @"\s+", "");
              if (IsValidMailAddress(validMail))
              {
                // The control's StyleId decides which list receives the address. An address whose
                // Value is already in that list is not added again.
                if (autoComplete.StyleId == "EmailRecipientsAutoComplete")
                {
                  if (!EmailRecipients.Select(i => i.Value).ToList().Contains(validMail))
                  {
                    EmailRecipients.Add(new AddressComObjectModel
                    {
                      Value = validMail,
                    });
                  }
                }
                if (autoComplete.StyleId == "EmailRecipientsCCAutoComplete")
                {
                  if (!EmailRecipientsCC.Select(i => i.Value).ToList().Contains(validMail))
                  {
                    EmailRecipientsCC.Add(new AddressComObjectModel
                    {
                      Value = validMail,
                    });
                  }
                }
              }
            }
            
          }
          // Always sent, even when nothing was added, so the view can clear the typed text.
          MessagingCenter.Send<NewEmailViewModel>(this, "ClearEmailRecipientsAutoComplete");
        }

        public ICommand RecipientsEntrySelectionChangedCommand => new Command((object e) => ExecuteRecipientsEntrySelectionChangedCommand(e));
        /// <summary>
        /// Adds the picked contact to the recipients unless an entry with the same Value exists. A
        /// null selection only clears the entry.
        /// </summary>
        public void ExecuteRecipientsEntrySelectionChangedCommand(object e)
        {
          var arg = (Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs)e;
          if (arg.Value != null)
          {
            var selectedRec = (AddressComObjectModel)arg.Value;
            if (!EmailRecipients.Select(i => i.Value).Contains(selectedRec.Value))
            {
              EmailRecipients.Add(selectedRec);
            }
          }
          MessagingCenter.Send<NewEmailViewModel>(this, "ClearEmailRecipientsAutoComplete");
        }

        public ICommand RecipientsCCEntrySelectionChangedCommand => new Command((object e) => ExecuteRecipientsCCEntrySelectionChangedCommand(e));
        public void ExecuteRecipientsCCEntrySelectionChangedCommand(object e)
        {
          var arg = (Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs)e;
          if (arg.Value != null)
          {
            var selectedRec = (AddressComObjectModel)arg.Value;
            // Duplicates are checked with Contains on the object itself, which uses
            // AddressComObjectModel's equality and not the Value comparison used for recipients.
            if (!EmailRecipientsCC.Contains(selectedRec))
            {
              EmailRecipientsCC.Add(selectedRec);
            }
          }
          MessagingCenter.Send<NewEmailViewModel>(this, "ClearEmailRecipientsAutoComplete");
        }

        public ICommand EmailRecipientsCCSelectionChanged => new Command((object e) => ExecuteEmailRecipientsCCSelectionChanged(e));

        public void ExecuteEmailRecipientsCCSelectionChanged(object e)
        {
            var elm = (Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs)e;
        }

        /// <summary>
        /// Returns false for null or empty input. Otherwise it returns true exactly when
        /// System.Net.Mail.MailAddress parses the text without a FormatException, so forms
        /// MailAddress accepts, such as a display name with an address in angle brackets, also
        /// pass.
        /// </summary>
        public bool IsValidMailAddress(string emailaddress)
        {
          if (string.IsNullOrEmpty(emailaddress))
            return false;
          try
          {
            var m = new MailAddress(emailaddress);
            return true;
          }
          catch (FormatException)
          {
            return false;
          }
        }
    }

}
