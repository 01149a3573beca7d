using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NortaTro.Enums;
using NortaTro.Models.Interfaces;

namespace NortaTro.Models
{
    /// <summary>
    /// One row of the documentation list. Id is the local and GarrilixId the server id of the
    /// Docu; the PDF of the documentation is created from them.
    /// </summary>
    public class DocuListModel : INotifyPropertyChanged, IModelForActivity
    {
        private int _garrilixId;
        private LocalActivityState _activityState;
        private bool _visible;
        private string _createUserName;
        private string _stateString;
        private string _docuInfo;
        private string _memberInfo;
        private int _mailCount;
        private ObservableCollection<DocuAttributeModel> _docuAttributes = new ObservableCollection<DocuAttributeModel>();

        public int Id { get; set; }

        public int GarrilixId
        {
            get => _garrilixId;
            set
            {
                if (_garrilixId != value)
                {
                    _garrilixId = value;
                    OnPropertyChanged("GarrilixId");
                    OnPropertyChanged("SyncStateIcon");
                }
            }
        }

        public LocalActivityState ActivityState
        {
            get => _activityState;
            set
            {
                if (_activityState != value)
                {
                    _activityState = value;
                    OnPropertyChanged("ActivityState");
                }
            }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Name of the staff member who created the documentation.
        /// </summary>
        public string CreateUserName
        {
            get => _createUserName;
            set
            {
                if (_createUserName != value)
                {
                    _createUserName = value;
                    OnPropertyChanged("CreateUserName");
                }
            }
        }

        /// <summary>
        /// Name of the documentation state.
        /// </summary>
        public string StateString
        {
            get => _stateString;
            set
            {
                if (_stateString != value)
                {
                    _stateString = value;
                    OnPropertyChanged("StateString");
                }
            }
        }

        /// <summary>
        /// Main line of the row (number, subject, date).
        /// </summary>
        public string DocuInfo
        {
            get => _docuInfo;
            set
            {
                if (_docuInfo != value)
                {
                    _docuInfo = value;
                    OnPropertyChanged("DocuInfo");
                }
            }
        }

        /// <summary>
        /// Members (addresses) assigned to the documentation; the line is hidden while empty.
        /// </summary>
        public string MemberInfo
        {
            get => _memberInfo;
            set
            {
                if (_memberInfo != value)
                {
                    _memberInfo = value;
                    OnPropertyChanged("MemberInfo");
                    OnPropertyChanged("MemberInfoVisible");
                }
            }
        }

        public bool MemberInfoVisible => !string.IsNullOrEmpty(MemberInfo);

        /// <summary>
        /// Number of e-mails sent with this documentation.
        /// </summary>
        public int MailCount
        {
            get => _mailCount;
            set
            {
                if (_mailCount != value)
                {
                    _mailCount = value;
                    OnPropertyChanged("MailCount");
                }
            }
        }

        public ObservableCollection<DocuAttributeModel> DocuAttributes
        {
            get => _docuAttributes;
            set
            {
                if (_docuAttributes != value)
                {
                    _docuAttributes = value;
                    OnPropertyChanged("DocuAttributes");
                }
            }
        }

        /// <summary>
        /// FontAwesome check mark once the documentation has a server id, empty before.
        /// </summary>
        public string SyncStateIcon => GarrilixId > 0 ? "\uF00C" : string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
    }
}
