using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using NortaTro.ContentViews;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// The HTML checklists of a document ("Zusatz") in a web view: their own HTML, in which an
    /// input is named after its field's server id and a signature field carries
    /// data-signature="field id". A script fills in the entered values; a changed input navigates
    /// to checklist://value?field=ID&amp;value=TEXT and a tap on a signature field to
    /// checklist://signature?field=ID. The view model takes these navigations: it keeps the
    /// values on the checklists' fields, from where the document saves them, and opens the
    /// signature pad for a signature field.
    /// </summary>
    public class ChecklistWebViewViewModel : ViewModelBase
    {
        #region Fields
        private const string ChecklistScheme = "checklist";
        private List<ChecklistModel> _checklistsForHTML;
        private ChecklistFieldModel _signatureField;
        private SignaturePadView signaturePadView;

        /// <summary>
        /// Fills the inputs from the values and reports every change; shows the signatures and
        /// opens the pad on a tap.
        /// </summary>
        private const string Script =
            "function send(kind, field, value) { window.location.href = 'checklist://' + kind + '?field=' + field + (value === undefined ? '' : '&value=' + encodeURIComponent(value)); }" +
            "document.querySelectorAll('input[name], select[name], textarea[name]').forEach(function (e) {" +
            " var v = values[e.name]; if (v !== undefined) { if (e.type == 'checkbox') e.checked = v == 'true'; else e.value = v; }" +
            " e.addEventListener('change', function () { send('value', e.name, e.type == 'checkbox' ? String(e.checked) : e.value); }); });" +
            "document.querySelectorAll('[data-signature]').forEach(function (e) {" +
            " var id = e.getAttribute('data-signature'); if (signatures[id]) e.innerHTML = '<img style=\"max-width:100%\" src=\"data:image/png;base64,' + signatures[id] + '\"/>';" +
            " e.addEventListener('click', function () { send('signature', id); }); });";
        #endregion

        #region Properties
        public List<ChecklistModel> ChecklistsForHTML
        {
            get => _checklistsForHTML;
            set
            {
                _checklistsForHTML = value;
                OnPropertyChanged("ChecklistsForHTML");
            }
        }

        /// <summary>
        /// One source for the view's lifetime; InitializeHtmlView sets its Html.
        /// </summary>
        public HtmlWebViewSource HtmlSource { get; } = new HtmlWebViewSource();

        public WebView ChecklistWebView { get; set; }

        /// <summary>
        /// Set by the signature pad while it is bound to this view model: the drawn signature as
        /// PNG, or null when nothing is drawn.
        /// </summary>
        public Func<Task<byte[]>> SignatureFromStream { get; set; }

        public bool SignaturePadIsEnabled => true;

        public string SignName { get; set; }

        public ICommand SaveSignatureButtonClicked => new Command(async () => await ExecuteSaveSignatureButtonClicked());
        #endregion

        public ChecklistWebViewViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService,
            IMessageService messageService, LogService logService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
        }

        /// <summary>
        /// Shows the checklists' HTML with the values entered so far.
        /// </summary>
        public async Task InitializeHtmlView()
        {
            try
            {
                var fields = (ChecklistsForHTML ?? new List<ChecklistModel>()).SelectMany(i => i.ChecklistFields).ToList();
                var values = fields.ToDictionary(i => i.Id.ToString(), i => i.GetValueCharacter());
                var signatures = fields.Where(i => i.InputBinary != null).ToDictionary(i => i.Id.ToString(), i => Convert.ToBase64String(i.InputBinary));

                var html = new StringBuilder("<html><head><meta name=\"viewport\" content=\"width=device-width\"/></head><body>");
                foreach (var checklist in ChecklistsForHTML ?? new List<ChecklistModel>())
                {
                    html.Append(checklist.Html);
                }
                html.Append("<script>var values = ").Append(JsonConvert.SerializeObject(values))
                    .Append("; var signatures = ").Append(JsonConvert.SerializeObject(signatures)).Append(";")
                    .Append(Script).Append("</script></body></html>");
                HtmlSource.Html = html.ToString();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Takes the checklist page's own navigations (see the class); other links open as usual.
        /// </summary>
        public async void ChecklistWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                if (!Uri.TryCreate(e.Url, UriKind.Absolute, out Uri uri) || uri.Scheme != ChecklistScheme)
                {
                    return;
                }
                e.Cancel = true;

                var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                int.TryParse(query["field"], out int fieldId);
                var field = ChecklistsForHTML?.SelectMany(i => i.ChecklistFields).FirstOrDefault(i => i.Id == fieldId);
                if (field == null)
                {
                    await _logService.WriteLogAsync("checklist field not found: " + e.Url, "", LogLevel.Error);
                    return;
                }

                switch (uri.Host)
                {
                    case "value":
                        field.SetValue(query["value"], field.InputBinary);
                        break;
                    case "signature":
                        _signatureField = field;
                        signaturePadView = ShowOverlay(signaturePadView);
                        signaturePadView.ShowNameEntry = false;
                        signaturePadView.ChecklistFieldId = field.Id;
                        signaturePadView.ClearSignaturePad(null, EventArgs.Empty);
                        break;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Keeps the drawn signature on its field and shows it in the page.
        /// </summary>
        private async Task ExecuteSaveSignatureButtonClicked()
        {
            try
            {
                var signature = SignatureFromStream == null ? null : await SignatureFromStream();
                if (signature == null)
                {
                    await _dialogService.ShowAlertAsync("Bitte unterschreiben.", "Unterschrift", "OK");
                    return;
                }
                if (_signatureField != null)
                {
                    _signatureField.InputBinary = signature;
                }
                _signatureField = null;
                ClearOverlay();
                await InitializeHtmlView();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
    }
}
