/*
 * Holds one order member as a bindable object for the member lists. It carries editable texts and
 * flags, the member type, and the address's communication entries as one full collection plus
 * separate e-mail and phone collections, each with a preferred entry. Each property with a private
 * backing field raises PropertyChanged through OnPropertyChanged only when the new value differs
 * from the stored one, so assigning the same value again stays silent. Name and the two address
 * ids are plain auto-properties that raise no event. Callers fill the collections; nothing in this
 * class reads or derives anything from them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NortaTro.Data.Entities;

namespace NortaTro.Models
{
    /// <summary>
    /// Member (Auftragsbeteiligter) of an order as shown and edited in the member lists, with the
    /// address's communication entries.
    /// </summary>
    public class MemberModel : INotifyPropertyChanged
    {
        private MemberType _memberType;
        private string _memberFunction;
        private string _description;
        private string _info;
        private bool _emailList;
        /// <summary>
        /// The three collections start empty, so a list bound before any data arrives shows nothing
        /// instead of meeting null. ObservableCollection itself reports additions and removals; the
        /// setters below only report when the whole collection is swapped.
        /// </summary>
        private ObservableCollection<AddressComObjectModel> _comObjects = new ObservableCollection<AddressComObjectModel>();
        private ObservableCollection<AddressComObjectModel> _emailComObjects = new ObservableCollection<AddressComObjectModel>();
        private ObservableCollection<AddressComObjectModel> _phoneComObjects = new ObservableCollection<AddressComObjectModel>();
        private AddressComObjectModel _preferedEmailComObject;
        private AddressComObjectModel _preferedPhoneComObject;
        /// <summary>
        /// These flags are set from outside; nothing here derives them from the communication
        /// collections.
        /// </summary>
        private bool _hasMail;
        private bool _hasPhone;
        private bool _hasWebsite;

        /// <summary>
        /// Name and the address ids raise no PropertyChanged, so a bound view keeps whatever value
        /// it read first.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The member row shown (a new one has no local id yet); saving writes the edits into it.
        /// </summary>
        public DocumentOrderMemberAssign OrderMemberAssign { get; set; }

        /// <summary>
        /// The member's address (local and server id), for taking the member over into a docu.
        /// </summary>
        public int AddressId { get; set; }
        public int GarrilixAddressId { get; set; }

        public MemberType MemberType
        {
            get => _memberType;
            set
            {
                if (_memberType != value)
                {
                    _memberType = value;
                    OnPropertyChanged("MemberType");
                    // MemberTypeString has no setter and is computed from MemberType, so its
                    // change is raised here as well. For example, setting MemberType to null turns
                    // MemberTypeString into null and refreshes any label bound to it.
                    OnPropertyChanged("MemberTypeString");
                }
            }
        }

        /// <summary>
        /// Name of the member type, or null without one.
        /// </summary>
        public string MemberTypeString => MemberType?.Name;

        public string MemberFunction
        {
            get => _memberFunction;
            set
            {
                if (_memberFunction != value)
                {
                    _memberFunction = value;
                    OnPropertyChanged("MemberFunction");
                }
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public string Info
        {
            get => _info;
            set
            {
                if (_info != value)
                {
                    _info = value;
                    OnPropertyChanged("Info");
                }
            }
        }

        public bool EmailList
        {
            get => _emailList;
            set
            {
                if (_emailList != value)
                {
                    _emailList = value;
                    OnPropertyChanged("EmailList");
                }
            }
        }

        public ObservableCollection<AddressComObjectModel> ComObjects
        {
            get => _comObjects;
            set
            {
                // Replacing the whole collection raises ComObjects so bound lists switch to the
                // new instance. Adding to the current instance raises nothing here and is reported
                // by the collection's own events.
                if (_comObjects != value)
                {
                    _comObjects = value;
                    OnPropertyChanged("ComObjects");
                }
            }
        }

        public ObservableCollection<AddressComObjectModel> EmailComObjects
        {
            get => _emailComObjects;
            set
            {
                if (_emailComObjects != value)
                {
                    _emailComObjects = value;
                    OnPropertyChanged("EmailComObjects");
                }
            }
        }

        public ObservableCollection<AddressComObjectModel> PhoneComObjects
        {
            get => _phoneComObjects;
            set
            {
                if (_phoneComObjects != value)
                {
                    _phoneComObjects = value;
                    OnPropertyChanged("PhoneComObjects");
                }
            }
        }

        /// <summary>
        /// The preferred entries are stored independently; nothing here checks that the chosen
        /// entry is an item of EmailComObjects or PhoneComObjects.
        /// </summary>
        public AddressComObjectModel PreferedEmailComObject
        {
            get => _preferedEmailComObject;
            set
            {
                if (_preferedEmailComObject != value)
                {
                    _preferedEmailComObject = value;
                    OnPropertyChanged("PreferedEmailComObject");
                }
            }
        }

        public AddressComObjectModel PreferedPhoneComObject
        {
            get => _preferedPhoneComObject;
            set
            {
                if (_preferedPhoneComObject != value)
                {
                    _preferedPhoneComObject = value;
                    OnPropertyChanged("PreferedPhoneComObject");
                }
            }
        }

        /// <summary>
        /// The lower-case names are used as they stand. The literal passed to OnPropertyChanged
        /// must match them exactly, including case, or bindings to hasMail would not refresh.
        /// </summary>
        public bool hasMail
        {
            get => _hasMail;
            set
            {
                if (_hasMail != value)
                {
                    _hasMail = value;
                    OnPropertyChanged("hasMail");
                }
            }
        }

        public bool hasPhone
        {
            get => _hasPhone;
            set
            {
                if (_hasPhone != value)
                {
                    _hasPhone = value;
                    OnPropertyChanged("hasPhone");
                }
            }
        }

        public bool hasWebsite
        {
            get => _hasWebsite;
            set
            {
                if (_hasWebsite != value)
                {
                    _hasWebsite = value;
                    OnPropertyChanged("hasWebsite");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass their property name as a literal. A call without an argument from
        /// inside a property gets that property's name through CallerMemberName, and the event is
        /// skipped when nobody has subscribed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
    }
}
