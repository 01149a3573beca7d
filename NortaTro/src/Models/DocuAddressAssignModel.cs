/*
 * Holds one document-to-address assignment for data binding and converts its sync-down form into a
 * local entity. The observable setters raise PropertyChanged only when the new value differs.
 * GetComObjects fills ComObjects for the address. RefreshPhoneAndMailComTypeCollections then sorts
 * those entries into phone and email lists and chooses the preferred ones, so it has to run after
 * loading. SetPreferedComObjects overwrites those choices with defaults, and
 * ConvertToEntityFromSync resolves server ids to local ids separately from the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using NortaTro.Services.Data;

namespace NortaTro.Models
{
    public class DocuAddressAssignModel : TransferModelBase, INotifyPropertyChanged, IModelForSyncDown
    {
        private string _memberFunction;
        private bool _emailList;
        private string _description;
        private string _info;
        private MemberType _memberType;
        private AddressComObjectModel _preferedEmailComObject;
        private AddressComObjectModel _preferedPhoneComObject;
        private ObservableCollection<AddressComObjectModel> _emailComObjects;
        private ObservableCollection<AddressComObjectModel> _phoneComObjects;
        private bool _hasMail;
        private bool _hasPhone;
        private bool _hasWebsite;
        private ObservableCollection<AddressComObjectModel> _comObjects = new ObservableCollection<AddressComObjectModel>();
        /// <summary>
        /// The two typed lists and ComObjects start empty, so GetComObjects can add and the refresh
        /// can loop and count without null checks. The setters still accept null, which is why
        /// SetPreferedComObjects checks for it.
        /// </summary>
        public DocuAddressAssignModel()
        {
            AddressData = new Address();
            EmailComObjects = new ObservableCollection<AddressComObjectModel>();
            PhoneComObjects = new ObservableCollection<AddressComObjectModel>();
            ComObjects = new ObservableCollection<AddressComObjectModel>();
        }

        public int DocuId { get; set; }
        public int GarrilixDocuId { get; set; }
        public int AddressId { get; set; }
        /// <summary>
        /// GetComObjects queries communication entries by this server-side address id, not by
        /// AddressId, so it must be set before loading.
        /// </summary>
        public int GarrilixAddressId { get; set; }
        public string MemberFunction
        {
            get => _memberFunction;
            set
            {
                if (_memberFunction != value)
                {
                    _memberFunction = value;
                    OnPropertyChanged();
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
                    OnPropertyChanged();
                }
            }
        }
        public bool Member { get; set; }
        public bool Invited { get; set; }
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged();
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
                    OnPropertyChanged();
                }
            }
        }

        public string Name { get; set; }
        public Address AddressData { get; set; }
        public bool IsDeleteRecord { get; set; }

        public int GarrilixStaffId { get; set; }
        public int? MemberTypeId { get; set; }

        public MemberType MemberType
        {
            get => _memberType;
            set
            {
                if (_memberType != value)
                {
                    _memberType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// These hold local ids. The refresh matches them against AddressComObjectModel.Id to find
        /// the preferred entry, and only on a match copies that entry's GarrilixId into the
        /// Garrilix counterpart.
        /// </summary>
        public int? PreferedEmailComObjectId { get; set; }
        public int? PreferedPhoneComObjectId { get; set; }
        public int? GarrilixPreferedEmailComObjectId { get; set; }
        public int? GarrilixPreferedPhoneComObjectId { get; set; }

        public ObservableCollection<AddressComObjectModel> ComObjects
        {
            get => _comObjects;
            set
            {
                if (_comObjects != value)
                {
                    _comObjects = value;
                    OnPropertyChanged();
                }
            }
        }

        public AddressComObjectModel PreferedEmailComObject
        {
            get => _preferedEmailComObject;
            set
            {
                if (_preferedEmailComObject != value)
                {
                    _preferedEmailComObject = value;
                    OnPropertyChanged();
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
                    OnPropertyChanged();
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
                    OnPropertyChanged();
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
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// hasMail, hasPhone and hasWebsite are only ever set to true by the refresh. No code here
        /// sets them back to false, so they stay true after the lists are rebuilt empty.
        /// </summary>
        public bool hasMail
        {
            get => _hasMail;
            set
            {
                if (_hasMail != value)
                {
                    _hasMail = value;
                    OnPropertyChanged();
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
                    OnPropertyChanged();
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
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Entries are appended to ComObjects without clearing it first, so calling this twice on
        /// the same instance adds each entry again. A null or empty result from the data service
        /// leaves ComObjects unchanged.
        /// </summary>
        public async Task GetComObjects(ComObjectDataService dataService, List<ComType> allComTypes, List<SysComType> allSysComTypes)
        {
            List<AddressComObject> addressComObjects = await dataService.GetComObjectsForAddress(GarrilixAddressId);

            if (addressComObjects != null && addressComObjects.Count > 0)
            {
                // Sorting by ComTypeId and then GarrilixId fixes the order of ComObjects. That
                // order carries into the phone and email lists and decides which entry the refresh
                // takes as first.
                foreach (var comObject in addressComObjects.OrderBy(i => i.ComTypeId).ThenBy(j => j.GarrilixId).ToList())
                {
                    // The entity's ComTypeId is matched against ComType.GarrilixId, so it holds a
                    // server id. When no type matches, null is passed on to ConvertFromEntity, and
                    // any entry it turns into null is left out.
                    ComType tempCom = allComTypes.FirstOrDefault(i => i.GarrilixId == comObject.ComTypeId);
                    AddressComObjectModel newComObject = new AddressComObjectModel().ConvertFromEntity(comObject, tempCom, allSysComTypes);
                    if (newComObject != null)
                    {
                        ComObjects.Add(newComObject);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the phone and email lists from ComObjects, then resolves the preferred entries,
        /// first by stored local id and otherwise by fallback. It contains no await, so all the
        /// work is done before the task is returned.
        /// </summary>
        public async Task RefreshPhoneAndMailComTypeCollections(List<SysComType> allSysComTypes)
        {
            // Assigning new collections rather than clearing the old ones raises PropertyChanged,
            // so bound views switch to the rebuilt lists.
            PhoneComObjects = new ObservableCollection<AddressComObjectModel>();
            EmailComObjects = new ObservableCollection<AddressComObjectModel>();
            foreach (var comObject in ComObjects)
            {
                // sysComType is read with no null check, so every entry's SysComTypeId must exist
                // in allSysComTypes.
                SysComType sysComType = allSysComTypes.Where(i => i.GarrilixId == comObject.SysComTypeId).FirstOrDefault();

                // Entries are routed by SysComType.GarrilixId: 1 and 2 go to the phone list, 3 to
                // the email list, 5 only sets hasWebsite, and any other id is skipped. For
                // SysComTypeIds [3, 1, 4, 2], the phone list holds the second and fourth entries
                // and the email list holds the first.
                if (sysComType.GarrilixId == 1 || sysComType.GarrilixId == 2)
                {
                    PhoneComObjects.Add(comObject);

                }
                else if (sysComType.GarrilixId == 3)
                {
                    EmailComObjects.Add(comObject);
                }
                else if (sysComType.GarrilixId == 5)
                {
                    if (!hasWebsite)
                    {
                        hasWebsite = true;
                    }
                }
            }

            // The stored id is looked up only in the freshly built email list. If its entry has
            // another SysComType or is absent, the result is null and
            // GarrilixPreferedEmailComObjectId keeps its old value.
            if (PreferedEmailComObjectId.HasValue)
            {
                PreferedEmailComObject = EmailComObjects.Where(i => i.Id == PreferedEmailComObjectId).FirstOrDefault();
                if (PreferedEmailComObject != null)
                {
                    GarrilixPreferedEmailComObjectId = PreferedEmailComObject.GarrilixId;
                }
            }

            if (PreferedPhoneComObjectId.HasValue)
            {
                PreferedPhoneComObject = PhoneComObjects.Where(i => i.Id == PreferedPhoneComObjectId).FirstOrDefault();
                if (PreferedPhoneComObject != null)
                {
                    GarrilixPreferedPhoneComObjectId = PreferedPhoneComObject.GarrilixId;
                }
            }

            // This fallback runs when no preferred phone was found. An entry with SysComTypeId 2
            // wins, otherwise the first entry is taken, so for SysComTypeIds [1, 1, 2] the third
            // entry is chosen. The fallback does not write PreferedPhoneComObjectId or its
            // Garrilix counterpart.
            if (PreferedPhoneComObject == null && PhoneComObjects.Count > 0)
            {
                //If preferedCom not found take ComType Mobile if found or take any com type
                if (PhoneComObjects.Where(i => i.SysComTypeId == 2).Any())
                {
                    PreferedPhoneComObject = PhoneComObjects.Where(i => i.SysComTypeId == 2).FirstOrDefault();
                }
                else
                {
                    PreferedPhoneComObject = PhoneComObjects.FirstOrDefault();
                }
            }
            // Email uses the same fallback with no type preference: the first entry is taken, and
            // the id properties stay unchanged.
            if (PreferedEmailComObject == null && EmailComObjects.Count > 0)
            {
                //If preferedCom not found take com type Mail or any other
                PreferedEmailComObject = EmailComObjects.FirstOrDefault();
            }

            if (PhoneComObjects.Count > 0)
            {
                hasPhone = true;
            }
            if (EmailComObjects.Count > 0)
            {
                hasMail = true;
            }

        }

        /// <summary>
        /// Unlike the refresh, this ignores any stored preferred ids and always replaces them with
        /// defaults. Email gets its first entry, and phone gets the first entry with SysComTypeId 2
        /// or else the first entry. When a list is empty the preferred object becomes null, but its
        /// id properties keep their old values.
        /// </summary>
        public void SetPreferedComObjects()
        {
            if (EmailComObjects != null)
            {
                PreferedEmailComObject = EmailComObjects.FirstOrDefault();
                if (PreferedEmailComObject != null)
                {
                    PreferedEmailComObjectId = PreferedEmailComObject.Id;
                    GarrilixPreferedEmailComObjectId = PreferedEmailComObject.GarrilixId;
                }
            }
            if (PhoneComObjects != null)
            {
                if (PhoneComObjects.Where(i => i.SysComTypeId == 2).Any())
                {
                    PreferedPhoneComObject = PhoneComObjects.Where(i => i.SysComTypeId == 2).FirstOrDefault();
                }
                else
                {
                    PreferedPhoneComObject = PhoneComObjects.FirstOrDefault();
                }

                if (PreferedPhoneComObject != null)
                {
                    GarrilixPreferedPhoneComObjectId = PreferedPhoneComObject.GarrilixId;
                    PreferedPhoneComObjectId = PreferedPhoneComObject.Id;
                }
            }
        }

        /// <summary>
        /// The server's DocuId and AddressId become the Garrilix ids on the entity, and local ids
        /// are then looked up from them. When a record is not yet stored locally, its local id
        /// stays 0, so the parent records need to be synced first.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Name, AddressData, IsDeleteRecord, GarrilixStaffId and the preferred-entry ids are
            // not carried over to the entity.
            DocuAddressAssign entityItem = new DocuAddressAssign();
            entityItem.GarrilixDocuId = this.DocuId;
            entityItem.GarrilixAddressId = this.AddressId;
            entityItem.ClientId = this.ClientId;
            entityItem.MemberFunction = this.MemberFunction;
            entityItem.EmailList = this.EmailList;
            entityItem.Member = this.Member;
            entityItem.Invited = Invited;
            entityItem.Description = this.Description;
            entityItem.Info = this.Info;
            entityItem.MemberTypeId = this.MemberTypeId;

            // The docu and address lookups run one after the other and do not depend on each
            // other. A missing docu does not stop the address lookup, and the entity is returned
            // either way. MemberTypeId is copied as given, without a lookup.
            Docu localDocu = await dbService.GetItemByGarrilixIdAsync<Docu>(entityItem.GarrilixDocuId);
            if (localDocu != null)
            {
                entityItem.DocuId = localDocu.Id;
            }

            Address localAddress = await dbService.GetItemByGarrilixIdAsync<Address>(entityItem.GarrilixAddressId);
            if (localAddress != null)
            {
                entityItem.AddressId = localAddress.Id;
            }
            return entityItem;
        }
    }
}
