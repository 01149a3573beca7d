/*
 * Holds one wage type's settings as a bindable model and converts between it and the WageType
 * entity in both directions. CopyFromEntity builds a fresh model from a stored entity and copies
 * every property, with both keys taken one to one. ConvertToEntityFromSync builds an entity from a
 * model whose Id holds the back-office key and places that key in GarrilixId. Only Unit, the nine
 * Obligatory properties and DisplayGroup1 to DisplayGroup3 raise PropertyChanged; the rest are
 * plain auto-properties, so a bound view is told about changes to those alone. A model built with
 * new starts with every Display flag true and every Obligatory flag false.
 */
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    /// <summary>
    /// Implements INotifyPropertyChanged for data binding, and IModelForSyncDown. Handlers attached
    /// to an instance stay with that instance, because neither conversion method writes to it:
    /// CopyFromEntity returns a new model and ConvertToEntityFromSync returns a new entity.
    /// </summary>
    public class WageTypeModel : System.ComponentModel.INotifyPropertyChanged, IModelForSyncDown
    {
        /// <summary>
        /// All thirteen Display flags start true, so a model built with new shows every field until
        /// a flag is cleared. The Obligatory flags and Valid, Deleted and Visible keep their
        /// default of false, and the numeric fields start at zero or null. When CopyFromEntity uses
        /// its object initializer, that initializer runs after this body and overwrites every one
        /// of these flags with the entity's values.
        /// </summary>
        public WageTypeModel()
        {
            DisplayAfterEffort = true;

            DisplayAmount = true;

            DisplayBilling = true;

            DisplayDescription = true;

            DisplayDescriptionOrder = true;

            // DisplayGroup1 to DisplayGroup3 go through notifying setters, so these three
            // assignments raise PropertyChanged. No handler can be subscribed while the
            // constructor runs, so the events reach no one.
            DisplayGroup1 = true;

            DisplayGroup2 = true;

            DisplayGroup3 = true;

            DisplayInfo = true;

            DisplayInfoOrder = true;

            DisplayOrderAmount = true;

            DisplayOrderPartialGroup = true;

            DisplayOrderPartialPosition = true;
        }

        /// <summary>
        /// In a model filled from sync this holds the back-office key. ConvertToEntityFromSync
        /// writes it to the entity's GarrilixId, not to the entity's Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// CopyFromEntity copies this value as it is. ConvertToEntityFromSync fills the entity's
        /// GarrilixId from Id instead of from this property.
        /// </summary>
        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Info { get; set; }

        public int Kind { get; set; }

        /// <summary>
        /// Backing field for Unit. The setter compares with != before writing, which for strings
        /// compares values, so assigning an equal string held in a different instance raises no
        /// event. Going from null to an empty string does count as a change and does notify.
        /// </summary>
        private string _unit;

        public string Unit
        {
            get => _unit;
            set
            {
                if (_unit != value)
                {
                    _unit = value;

                    // The event argument is the literal property name. Omitting it would give the
                    // same string, because the CallerMemberName default reports the property name
                    // when called from a setter.
                    OnPropertyChanged("Unit");
                }
            }
        }

        /// <summary>
        /// Nullable ids like this one pass through both conversions unchanged, so null on one side
        /// stays null on the other.
        /// </summary>
        public int? WageTypeIdStaffbooking { get; set; }

        public int? WageTypeIdOrderbooking { get; set; }

        public int Inputype { get; set; }

        public int Sort { get; set; }

        public string ForeignId { get; set; }

        public int? ArticleId { get; set; }

        /// <summary>
        /// Held as decimal? while the three booking factors below are double. Moving a value
        /// between them needs an explicit cast and can change it slightly: 0.1m converted to double
        /// is only the nearest binary value to 0.1.
        /// </summary>
        public decimal? MultiplicatorWageCosts { get; set; }

        public int? WageAccountId { get; set; }

        public int? WageAccountTypeId { get; set; }

        public bool AddToHours { get; set; }

        /// <summary>
        /// A model built with new starts these three factors at 0.0, not 1.0. Only CopyFromEntity
        /// or an explicit assignment gives them another value.
        /// </summary>
        public double FactorToAccountBooking { get; set; }

        public double FactorToStaffBooking { get; set; }

        public double FactorToOrderBooking { get; set; }

        public int? StaffBookingUseFieldAsFactor { get; set; }

        public int? OrderBookingUseFieldAsFactor { get; set; }

        public int? FixedOrderId { get; set; }

        public string Special { get; set; }

        public bool DefaultBilling { get; set; }

        public bool DefaultAfterEffort { get; set; }

        public int? DefaultGroup1Id { get; set; }

        public int? DefaultGroup2Id { get; set; }

        public int? DefaultGroup3Id { get; set; }

        /// <summary>
        /// Null here is distinct from zero and stays null through both conversions.
        /// </summary>
        public decimal? DefaultAmount { get; set; }

        public decimal? DefaultOrderAmount { get; set; }

        public string DefaultDescription { get; set; }

        public string DefaultDescriptionOrder { get; set; }

        public string DefaultInfo { get; set; }

        public string DefaultInfoOrder { get; set; }

        /// <summary>
        /// Each notifying Obligatory property below follows the same steps: compare with the
        /// backing field, write it, then raise PropertyChanged with the literal property name. That
        /// literal must match the property name exactly, or bindings listening for the name miss
        /// the change. Renaming a property without editing its string breaks this without any
        /// error.
        /// </summary>
        private bool _obligatoryGroup1;

        public bool ObligatoryGroup1
        {
            get => _obligatoryGroup1;
            set
            {
                // Returning early on an equal value means a bound control that writes back the
                // value it just read raises no second event. It also keeps handlers from running
                // for assignments that change nothing.
                if (_obligatoryGroup1 != value)
                {
                    _obligatoryGroup1 = value;

                    // Raised after the field is written, so a handler that reads ObligatoryGroup1
                    // sees the new value.
                    OnPropertyChanged("ObligatoryGroup1");
                }
            }
        }

        private bool _obligatoryGroup2;

        public bool ObligatoryGroup2
        {
            get => _obligatoryGroup2;
            set
            {
                if (_obligatoryGroup2 != value)
                {
                    _obligatoryGroup2 = value;

                    OnPropertyChanged("ObligatoryGroup2");
                }
            }
        }

        private bool _obligatoryGroup3;

        public bool ObligatoryGroup3
        {
            get => _obligatoryGroup3;
            set
            {
                if (_obligatoryGroup3 != value)
                {
                    _obligatoryGroup3 = value;

                    OnPropertyChanged("ObligatoryGroup3");
                }
            }
        }

        private bool _obligatoryInfo;

        public bool ObligatoryInfo
        {
            get => _obligatoryInfo;
            set
            {
                if (_obligatoryInfo != value)
                {
                    _obligatoryInfo = value;

                    OnPropertyChanged("ObligatoryInfo");
                }
            }
        }

        private bool _obligatoryInfoOrder;

        public bool ObligatoryInfoOrder
        {
            get => _obligatoryInfoOrder;
            set
            {
                if (_obligatoryInfoOrder != value)
                {
                    _obligatoryInfoOrder = value;

                    OnPropertyChanged("ObligatoryInfoOrder");
                }
            }
        }

        private bool _obligatoryDescription;

        public bool ObligatoryDescription
        {
            get => _obligatoryDescription;
            set
            {
                if (_obligatoryDescription != value)
                {
                    _obligatoryDescription = value;

                    OnPropertyChanged("ObligatoryDescription");
                }
            }
        }

        private bool _obligatoryDescriptionOrder;

        public bool ObligatoryDescriptionOrder
        {
            get => _obligatoryDescriptionOrder;
            set
            {
                if (_obligatoryDescriptionOrder != value)
                {
                    _obligatoryDescriptionOrder = value;

                    OnPropertyChanged("ObligatoryDescriptionOrder");
                }
            }
        }

        private bool _obligatoryOrderPartialGroup;

        public bool ObligatoryOrderPartialGroup
        {
            get => _obligatoryOrderPartialGroup;
            set
            {
                if (_obligatoryOrderPartialGroup != value)
                {
                    _obligatoryOrderPartialGroup = value;

                    OnPropertyChanged("ObligatoryOrderPartialGroup");
                }
            }
        }

        private bool _obligatoryOrderPartialPosition;

        public bool ObligatoryOrderPartialPosition
        {
            get => _obligatoryOrderPartialPosition;
            set
            {
                if (_obligatoryOrderPartialPosition != value)
                {
                    _obligatoryOrderPartialPosition = value;

                    OnPropertyChanged("ObligatoryOrderPartialPosition");
                }
            }
        }

        /// <summary>
        /// DisplayGroup1 to DisplayGroup3 notify, but the other ten Display flags further down are
        /// auto-properties. Changing one of those ten on a bound instance does not refresh the view
        /// until the value is read again.
        /// </summary>
        private bool _displayGroup1;

        public bool DisplayGroup1
        {
            get => _displayGroup1;
            set
            {
                if (_displayGroup1 != value)
                {
                    _displayGroup1 = value;

                    OnPropertyChanged("DisplayGroup1");
                }
            }
        }

        private bool _displayGroup2;

        public bool DisplayGroup2
        {
            get => _displayGroup2;
            set
            {
                if (_displayGroup2 != value)
                {
                    _displayGroup2 = value;

                    OnPropertyChanged("DisplayGroup2");
                }
            }
        }

        private bool _displayGroup3;

        public bool DisplayGroup3
        {
            get => _displayGroup3;
            set
            {
                if (_displayGroup3 != value)
                {
                    _displayGroup3 = value;

                    OnPropertyChanged("DisplayGroup3");
                }
            }
        }

        /// <summary>
        /// Plain auto-property: assigning it never raises PropertyChanged. The constructor sets it
        /// to true.
        /// </summary>
        public bool DisplayBilling { get; set; }

        public bool DisplayAfterEffort { get; set; }

        public bool DisplayAmount { get; set; }

        public bool DisplayOrderAmount { get; set; }

        public bool DisplayInfo { get; set; }

        public bool DisplayInfoOrder { get; set; }

        public bool DisplayDescription { get; set; }

        public bool DisplayDescriptionOrder { get; set; }

        public bool DisplayOrderPartialGroup { get; set; }

        public bool DisplayOrderPartialPosition { get; set; }

        /// <summary>
        /// Valid, Deleted and Visible start false in a model built with new. Both conversions copy
        /// them without checking them.
        /// </summary>
        public bool Valid { get; set; }

        public bool Deleted { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Null until a handler subscribes. OnPropertyChanged checks for this before invoking.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Because of CallerMemberName, calling this with no argument from a setter reports that
        /// property's name, and calling it from an ordinary method reports that method's name.
        /// Handlers run synchronously on the calling thread, before the setter that raised the
        /// event returns. With no subscribers, nothing happens.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(_PropertyName));
            }
        }

        /// <summary>
        /// Returns a new model and leaves this instance unchanged, so handlers attached to this
        /// instance do not see the copied values. Passing a null item throws when its first member
        /// is read. Id and GarrilixId are copied one to one here, unlike in
        /// ConvertToEntityFromSync.
        /// </summary>
        public WageTypeModel CopyFromEntity(WageType item)
        {
            // The initializer assigns after the parameterless constructor, so each notifying
            // setter compares with the constructor's default. A Display flag that the entity has
            // as false therefore raises an event, but no handler is subscribed to the fresh
            // instance yet. Every value is read from item and none from this instance, so any
            // instance, even a blank one, can be used to call the method.
            return new WageTypeModel
            {
                AddToHours = item.AddToHours,

                ArticleId = item.ArticleId,

                ClientId = item.ClientId,

                DefaultAfterEffort = item.DefaultAfterEffort,

                DefaultAmount = item.DefaultAmount,

                DefaultBilling = item.DefaultBilling,

                DefaultDescription = item.DefaultDescription,

                DefaultDescriptionOrder = item.DefaultDescriptionOrder,

                DefaultGroup1Id = item.DefaultGroup1Id,

                DefaultGroup2Id = item.DefaultGroup2Id,

                DefaultGroup3Id = item.DefaultGroup3Id,

                DefaultInfo = item.DefaultInfo,

                DefaultInfoOrder = item.DefaultInfoOrder,

                DefaultOrderAmount = item.DefaultOrderAmount,

                Deleted = item.Deleted,

                Description = item.Description,

                DisplayAfterEffort = item.DisplayAfterEffort,

                DisplayAmount = item.DisplayAmount,

                DisplayBilling = item.DisplayBilling,

                DisplayDescription = item.DisplayDescription,

                DisplayDescriptionOrder = item.DisplayDescriptionOrder,

                DisplayGroup1 = item.DisplayGroup1,

                DisplayGroup2 = item.DisplayGroup2,

                DisplayGroup3 = item.DisplayGroup3,

                DisplayInfo = item.DisplayInfo,

                DisplayInfoOrder = item.DisplayInfoOrder,

                DisplayOrderAmount = item.DisplayOrderAmount,

                DisplayOrderPartialGroup = item.DisplayOrderPartialGroup,

                DisplayOrderPartialPosition = item.DisplayOrderPartialPosition,

                FactorToAccountBooking = item.FactorToAccountBooking,

                FactorToOrderBooking = item.FactorToOrderBooking,

                FactorToStaffBooking = item.FactorToStaffBooking,

                FixedOrderId = item.FixedOrderId,

                ForeignId = item.ForeignId,

                Id = item.Id,

                Info = item.Info,

                Inputype = item.Inputype,

                Kind = item.Kind,

                GarrilixId = item.GarrilixId,

                MultiplicatorWageCosts = item.MultiplicatorWageCosts,

                Name = item.Name,

                ObligatoryDescription = item.ObligatoryDescription,

                ObligatoryDescriptionOrder = item.ObligatoryDescriptionOrder,

                ObligatoryGroup1 = item.ObligatoryGroup1,

                ObligatoryGroup2 = item.ObligatoryGroup2,

                ObligatoryGroup3 = item.ObligatoryGroup3,

                ObligatoryInfo = item.ObligatoryInfo,

                ObligatoryInfoOrder = item.ObligatoryInfoOrder,

                ObligatoryOrderPartialGroup = item.ObligatoryOrderPartialGroup,

                ObligatoryOrderPartialPosition = item.ObligatoryOrderPartialPosition,

                OrderBookingUseFieldAsFactor = item.OrderBookingUseFieldAsFactor,

                Sort = item.Sort,

                Special = item.Special,

                StaffBookingUseFieldAsFactor = item.StaffBookingUseFieldAsFactor,

                Unit = item.Unit,

                Valid = item.Valid,

                Visible = item.Visible,

                WageAccountId = item.WageAccountId,

                WageAccountTypeId = item.WageAccountTypeId,

                WageTypeIdOrderbooking = item.WageTypeIdOrderbooking,

                WageTypeIdStaffbooking = item.WageTypeIdStaffbooking
            };
        }

        /// <summary>
        /// Returns object rather than WageType, so callers must cast the result. Nothing is
        /// awaited, so the work runs synchronously on the caller's thread and the task is already
        /// complete when it is returned.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Id becomes GarrilixId, and the entity's own Id stays at its default. A model made by
            // CopyFromEntity carries the local Id in Id, so converting it back this way would put
            // that local Id into GarrilixId.
            return new WageType
            {
                GarrilixId = Id,

                ClientId = ClientId,

                Name = Name,

                Description = Description,

                Info = Info,

                Kind = Kind,

                Unit = Unit,

                WageTypeIdStaffbooking = WageTypeIdStaffbooking,

                WageTypeIdOrderbooking = WageTypeIdOrderbooking,

                Inputype = Inputype,

                Sort = Sort,

                ForeignId = ForeignId,

                ArticleId = ArticleId,

                MultiplicatorWageCosts = MultiplicatorWageCosts,

                WageAccountId = WageAccountId,

                WageAccountTypeId = WageAccountTypeId,

                AddToHours = AddToHours,

                FactorToAccountBooking = FactorToAccountBooking,

                FactorToStaffBooking = FactorToStaffBooking,

                StaffBookingUseFieldAsFactor = StaffBookingUseFieldAsFactor,

                FactorToOrderBooking = FactorToOrderBooking,

                OrderBookingUseFieldAsFactor = OrderBookingUseFieldAsFactor,

                Special = Special,

                FixedOrderId = FixedOrderId,

                DefaultBilling = DefaultBilling,

                DefaultAfterEffort = DefaultAfterEffort,

                DefaultGroup1Id = DefaultGroup1Id,

                DefaultGroup2Id = DefaultGroup2Id,

                DefaultGroup3Id = DefaultGroup3Id,

                ObligatoryGroup1 = ObligatoryGroup1,

                ObligatoryGroup2 = ObligatoryGroup2,

                ObligatoryGroup3 = ObligatoryGroup3,

                ObligatoryInfo = ObligatoryInfo,

                ObligatoryInfoOrder = ObligatoryInfoOrder,

                ObligatoryDescription = ObligatoryDescription,

                ObligatoryDescriptionOrder = ObligatoryDescriptionOrder,

                ObligatoryOrderPartialGroup = ObligatoryOrderPartialGroup,

                ObligatoryOrderPartialPosition = ObligatoryOrderPartialPosition,

                DisplayGroup1 = DisplayGroup1,

                DisplayGroup2 = DisplayGroup2,

                DisplayGroup3 = DisplayGroup3,

                DisplayBilling = DisplayBilling,

                DisplayAfterEffort = DisplayAfterEffort,

                DisplayOrderAmount = DisplayOrderAmount,

                DisplayInfo = DisplayInfo,

                DisplayInfoOrder = DisplayInfoOrder,

                DisplayDescription = DisplayDescription,

                DisplayDescriptionOrder = DisplayDescriptionOrder,

                DisplayOrderPartialGroup = DisplayOrderPartialGroup,

                DisplayOrderPartialPosition = DisplayOrderPartialPosition,

                Valid = Valid,

                Deleted = Deleted,

                Visible = Visible,

                DisplayAmount = DisplayAmount,

                DefaultOrderAmount = DefaultOrderAmount,

                DefaultInfoOrder = DefaultInfoOrder,

                DefaultInfo = DefaultInfo,

                DefaultDescriptionOrder = DefaultDescriptionOrder,

                DefaultDescription = DefaultDescription,

                DefaultAmount = DefaultAmount
            };
        }
    }
}
