using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Communication entry of an address (phone, mail, web, ...) as received from the server and as
    /// shown in the contact lists. AddressId and ComTypeId are server ids.
    /// </summary>
    public class AddressComObjectModel : TransferModelBase, IModelForSyncDown
    {
        private bool _isSelectedForContact;

        public int AddressId { get; set; }
        public int ComTypeId { get; set; }
        public string Value { get; set; }
        public string Info { get; set; }
        public int? Sort { get; set; }
        public string ForeignId { get; set; }

        /// <summary>
        /// Server id of the SysComType behind ComTypeId (1/2 phone, 3 mail, 5 web); set by
        /// ConvertFromEntity.
        /// </summary>
        public int SysComTypeId { get; set; }
        public string ComTypeName { get; set; }
        /// <summary>
        /// Font Awesome glyph of the SysComType, shown on the contact button.
        /// </summary>
        public string Symbol { get; set; }
        public bool ContactButtonIsVisible { get; set; }
        public Address Address { get; set; }

        public bool IsSelectedForContact
        {
            get => _isSelectedForContact;
            set
            {
                if (_isSelectedForContact != value)
                {
                    _isSelectedForContact = value;
                    OnPropertyChanged("IsSelectedForContact");
                }
            }
        }

        /// <summary>
        /// Builds a new model from the stored entry. comType may be null (unknown com type); the
        /// name, symbol and SysComTypeId then stay empty and no contact button is shown. Returns
        /// null for a null entry.
        /// </summary>
        public AddressComObjectModel ConvertFromEntity(AddressComObject comObject, ComType comType, List<SysComType> allSysComTypes)
        {
            if (comObject == null)
            {
                return null;
            }

            var model = new AddressComObjectModel
            {
                Id = comObject.Id,
                GarrilixId = comObject.GarrilixId,
                ClientId = comObject.ClientId,
                AddressId = comObject.AddressId,
                ComTypeId = comObject.ComTypeId,
                Value = comObject.Value,
                Info = comObject.Info,
                Sort = comObject.Sort,
                ForeignId = comObject.ForeignId
            };

            if (comType != null)
            {
                model.ComTypeName = comType.Name;
                model.SysComTypeId = comType.SysComTypeId;

                SysComType sysComType = allSysComTypes?.FirstOrDefault(i => i.GarrilixId == comType.SysComTypeId);
                if (sysComType != null)
                {
                    model.Symbol = sysComType.Symbol;
                    // Phone (1, 2), mail (3) and web (5) can be opened from the app.
                    model.ContactButtonIsVisible = !string.IsNullOrEmpty(sysComType.Symbol) &&
                        (sysComType.GarrilixId == 1 || sysComType.GarrilixId == 2 || sysComType.GarrilixId == 3 || sysComType.GarrilixId == 5);
                }
            }

            return model;
        }

        /// <summary>
        /// Server Id becomes GarrilixId; AddressId and ComTypeId stay server ids, as in the update
        /// path and in ComObjectDataService.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new AddressComObject
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                AddressId = AddressId,
                ComTypeId = ComTypeId,
                Value = Value,
                Info = Info,
                Sort = Sort,
                ForeignId = ForeignId
            };
        }
    }
}
