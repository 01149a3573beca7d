/*
 * Holds the bindable state of a wage-booking screen: settings flags, visibility flags, picker-open
 * flags, and the current order, order partial group, wage groups and calendar date. Most setters
 * first check whether the value has changed and raise OnPropertyChanged only then; IsInitializing,
 * SettingCompletion, the IsWageGroupNDisplay flags and the WageNGroupIsChecked flags raise it on
 * every assignment. Selecting an order rebuilds the order partial group list from
 * AllOrderPartialGroups and may switch SelectedWageType to the order's default. Changing the date
 * refreshes the date button text, reloads wages and, outside initialization, refreshes team member
 * selection. Wage group and partial group changes re-run
 * ExecutePossiblyMandatoryFieldsChangedCommand.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    public partial class WagesViewModel : ViewModelBase
    {
        /// <summary>
        /// When true, selecting an order keeps the current SelectedWageType instead of switching to
        /// the order's WageTypeDefault; partial group handling is not affected by it.
        /// </summary>
        private bool lockWageTypeChange;
        /// <summary>
        /// Backing field for IsInitializing, read by the CalendarSelectedDate setter to skip the
        /// team member refresh.
        /// </summary>
        private bool _isInitializing;
        string orderIdString = string.Empty;
        private string orderName = String.Empty;
        private string orderNumber = String.Empty;
        private Staff loggedInStaff;

        /// <summary>
        /// Raises the change event on every assignment, even with an unchanged value. Set it to
        /// true before assigning the first calendar date so that UpdateTeamMembersForSelection is
        /// skipped for that assignment.
        /// </summary>
        public bool IsInitializing 
        { 
            get => _isInitializing; 
            set 
            {
                _isInitializing = value;
                OnPropertyChanged(nameof(IsInitializing));
            } 
        }


        /// <summary>
        /// Changes are detected by the != operator on Staff, so assigning the same instance again
        /// raises nothing.
        /// </summary>
        public Staff LoggedInStaff
        {
            get => loggedInStaff;
            set
            {
                if (loggedInStaff != value)
                {
                    loggedInStaff = value;
                    OnPropertyChanged(nameof(LoggedInStaff));
                }
            }
        }

        public Command NavigateToHomeCommand { get; set; }

        private ObservableCollection<OrderModel> _allOrders;
        /// <summary>
        /// While the backing field is null, the getter returns a new empty collection without
        /// storing it, so each read yields a different instance and items added to it are not kept;
        /// only a collection assigned through the setter persists and notifies.
        /// </summary>
        public ObservableCollection<OrderModel> AllOrders
        {
            get
            {
                if (_allOrders == null)
                {
                    return new ObservableCollection<OrderModel>();
                }
                else
                {
                    return _allOrders;
                }
            }
            set
            {
                if (_allOrders != value)
                {
                    _allOrders = value;
                    OnPropertyChanged(nameof(AllOrders));
                }
            }
        }

        private OrderModel _selectedOrderModel;

        /// <summary>
        /// On a change to a non-null order, the setter rebuilds OrderPartialGroups and its
        /// visibility, then may apply the order's default wage type, and raises its own change
        /// event last so observers already see both updates. Assigning null only stores null and
        /// notifies; the partial group list and its visibility keep their previous values.
        /// </summary>
        public OrderModel SelectedOrderModel
        {
            get => _selectedOrderModel;
            set
            {
                if (_selectedOrderModel != value)
                {
                    _selectedOrderModel = value;
                    if (_selectedOrderModel != null)
                    {
                        // Partial groups are offered in two cases: no wage type is selected yet,
                        // the global setting is on and groups are loaded; or the selected wage
                        // type itself asks for them. Example: SelectedWageType null,
                        // settingDisplayOrderPartialGroup true and 3 loaded groups enter the
                        // branch; a selected wage type with DisplayOrderPartialGroup false skips
                        // it even if the setting is on. AllOrderPartialGroups.Count is evaluated
                        // first for every non-null order, so that list must be assigned
                        // beforehand. SelectedWageType is read here before the default wage type
                        // below can change it.
                        if ((AllOrderPartialGroups.Count > 0
                            && settingDisplayOrderPartialGroup
                            && SelectedWageType == null)
                           ||
                           (SelectedWageType != null
                            && SelectedWageType.DisplayOrderPartialGroup))
                        {
                            // Only groups whose OrderId equals the selected order's Id are kept.
                            List<OrderPartialGroupModel> OpgInOrder = AllOrderPartialGroups.Where(i => i.OrderId == _selectedOrderModel.Id).ToList();
                            if (OpgInOrder.Count > 0)
                            {
                                // An extra entry with Id 0 is added as the no-group choice;
                                // sorting by Id puts it ahead of any positive Id. Example: groups
                                // with Ids 7 and 3 become Ids 0, 3, 7. SelectedOrderPartialGroup
                                // treats Id 0 like null and clears the button text.
                                OpgInOrder.Add(new OrderPartialGroupModel() { Id = 0, Name = "leer" });
                                OrderPartialGroups = new ObservableCollection<OrderPartialGroupModel>(OpgInOrder.OrderBy(i => i.Id).ToList());
                                OrderPartialGroupIsVisible = true;
                            }
                            else
                            {
                                // The order has no groups of its own, so the picker is emptied and
                                // hidden instead of showing only the placeholder.
                                OrderPartialGroups = new ObservableCollection<OrderPartialGroupModel>();
                                OrderPartialGroupIsVisible = false;
                            }
                        }
                        else
                        {
                            // Partial groups are not wanted for this combination of setting and
                            // wage type, so any list left from the previous order is replaced by
                            // an empty one and hidden.
                            OrderPartialGroups = new ObservableCollection<OrderPartialGroupModel>();
                            OrderPartialGroupIsVisible = false;
                        }

                        // Standard-Tätigkeit lt. Baustelle
                        if (_selectedOrderModel.WageTypeDefault != null && !lockWageTypeChange)
                        {
                            // The lookup matches WageTypeList entries on GarrilixId and takes the
                            // first hit; if no entry matches, the current SelectedWageType stays
                            // as it is.
                            WageTypeModel wageTypeFromOrder = WageTypeList.Where(i => i.GarrilixId == _selectedOrderModel.WageTypeDefault).FirstOrDefault();
                            if (wageTypeFromOrder != null)
                            {
                                SelectedWageType = wageTypeFromOrder;
                            }
                        }
                    }
                    OnPropertyChanged(nameof(SelectedOrderModel));
                }
            }
        }

        /// <summary>
        /// Plain auto-property: assigning it raises no change event and triggers no other logic.
        /// </summary>
        public OrderModel PreviousSelectedOrderModel { get; set; }

        private bool _settingFieldBilling;
        /// <summary>
        /// The lower-case setting* properties below hold configuration values. Each one raises its
        /// change event only on an actual change, and each is independent of the matching
        /// *IsVisible property; the two are not linked in these setters.
        /// </summary>
        public bool settingFieldBilling
        {
            get => _settingFieldBilling;
            set
            {
                if (_settingFieldBilling != value)
                {
                    _settingFieldBilling = value;
                    OnPropertyChanged(nameof(settingFieldBilling));
                }
            }
        }

        private bool _settingDisplayOrderPartialGroup;
        public bool settingDisplayOrderPartialGroup
        {
            get => _settingDisplayOrderPartialGroup;
            set
            {
                if (_settingDisplayOrderPartialGroup != value)
                {
                    _settingDisplayOrderPartialGroup = value;
                    OnPropertyChanged(nameof(settingDisplayOrderPartialGroup));
                }
            }
        }

        private bool _settingDisplayOrderPartialPosition;
        public bool settingDisplayOrderPartialPosition
        {
            get => _settingDisplayOrderPartialPosition;
            set
            {
                if (_settingDisplayOrderPartialPosition != value)
                {
                    _settingDisplayOrderPartialPosition = value;
                    OnPropertyChanged(nameof(settingDisplayOrderPartialPosition));
                }
            }
        }

        private bool _settingFieldInfo;
        public bool settingFieldInfo
        {
            get => _settingFieldInfo;
            set
            {
                if (_settingFieldInfo != value)
                {
                    _settingFieldInfo = value;
                    OnPropertyChanged(nameof(settingFieldInfo));
                }
            }
        }

        /// <summary>
        /// Visibility flag for the info field, kept separately from settingFieldInfo; it changes
        /// only when assigned.
        /// </summary>
        private bool _fieldInfoIsVisible;
        public bool FieldInfoIsVisible
        {
            get => _fieldInfoIsVisible;
            set
            {
                if (_fieldInfoIsVisible != value)
                {
                    _fieldInfoIsVisible = value;
                    OnPropertyChanged(nameof(FieldInfoIsVisible));
                }
            }
        }

        private bool _settingFieldInfoBilling;
        public bool settingFieldInfoBilling
        {
            get => _settingFieldInfoBilling;
            set
            {
                if (_settingFieldInfoBilling != value)
                {
                    _settingFieldInfoBilling = value;
                    OnPropertyChanged(nameof(settingFieldInfoBilling));
                }
            }
        }

        /// <summary>
        /// Visibility flag for the billing info field, kept separately from
        /// settingFieldInfoBilling.
        /// </summary>
        private bool _fieldInfoBillingIsVisible;
        public bool FieldInfoBillingIsVisible
        {
            get => _fieldInfoBillingIsVisible;
            
            set
            {
                if (_fieldInfoBillingIsVisible != value)
                {
                    _fieldInfoBillingIsVisible = value;
                    OnPropertyChanged(nameof(FieldInfoBillingIsVisible));
                }
            }
        }

        private bool _settingFieldDescription;
        public bool settingFieldDescription
        {
            get => _settingFieldDescription;
            set
            {
                if (_settingFieldDescription != value)
                {
                    _settingFieldDescription = value;
                    OnPropertyChanged(nameof(settingFieldDescription));
                }
            }
        }

        /// <summary>
        /// Visibility flag for the description field, kept separately from settingFieldDescription.
        /// </summary>
        private bool _fieldDescriptionIsVisible;
        public bool FieldDescriptionIsVisible
        {
            get => _fieldDescriptionIsVisible;
            set
            {
                if (_fieldDescriptionIsVisible != value)
                {
                    _fieldDescriptionIsVisible = value;
                    OnPropertyChanged(nameof(FieldDescriptionIsVisible));
                }
            }
        }

        bool _settingFieldDescriptionOrder;
        public bool settingFieldDescriptionOrder
        {
            get => _settingFieldDescriptionOrder;
            set
            {
                if (_settingFieldDescriptionOrder != value)
                {
                    _settingFieldDescriptionOrder = value;
                    OnPropertyChanged(nameof(settingFieldDescriptionOrder));
                }
            }
        }

        /// <summary>
        /// Visibility flag for the order description field, kept separately from
        /// settingFieldDescriptionOrder.
        /// </summary>
        private bool _fieldDescriptionOrderIsVisible;
        public bool FieldDescriptionOrderIsVisible
        {
            get => _fieldDescriptionOrderIsVisible;
            set
            {
                if (_fieldDescriptionOrderIsVisible != value)
                {
                    _fieldDescriptionOrderIsVisible = value;
                    OnPropertyChanged(nameof(FieldDescriptionOrderIsVisible));
                }
            }
        }

        /// <summary>
        /// Written by the SelectedOrderModel setter: true only when the selected order has at least
        /// one partial group and partial groups are wanted.
        /// </summary>
        private bool _orderPartialGroupIsVisible;
        public bool OrderPartialGroupIsVisible
        {
            get => _orderPartialGroupIsVisible;
            set
            {
                if (_orderPartialGroupIsVisible != value)
                {
                    _orderPartialGroupIsVisible = value;
                    OnPropertyChanged(nameof(OrderPartialGroupIsVisible));
                }
            }
        }

        /// <summary>
        /// Plain text property; it is not updated by SelectedOrderPartialGroup, which writes
        /// OrderPartialGroupButtonName instead.
        /// </summary>
        private string _orderPartialGroupName;
        public string OrderPartialGroupName
        {
            get => _orderPartialGroupName;
            set
            {
                if (_orderPartialGroupName != value)
                {
                    _orderPartialGroupName = value;
                    OnPropertyChanged(nameof(OrderPartialGroupName));
                }
            }
        }

        /// <summary>
        /// Display names of configurable fields; like the other setting* strings they may be null,
        /// because these setters do not replace null.
        /// </summary>
        private string _settingFieldNameInfo;
        public string settingFieldNameInfo
        {
            get => _settingFieldNameInfo;
            set
            {
                if (_settingFieldNameInfo != value)
                {
                    _settingFieldNameInfo = value;
                    OnPropertyChanged(nameof(settingFieldNameInfo));
                }
            }
        }

        private string _settingFieldNameInfoOrder;
        public string settingFieldNameInfoOrder
        {
            get => _settingFieldNameInfoOrder;
            set
            {
                if (_settingFieldNameInfoOrder != value)
                {
                    _settingFieldNameInfoOrder = value;
                    OnPropertyChanged(nameof(settingFieldNameInfoOrder));
                }
            }
        }

        private string _settingFieldNameDescription;
        public string settingFieldNameDescription
        {
            get => _settingFieldNameDescription;
            set
            {
                if (_settingFieldNameDescription != value)
                {
                    _settingFieldNameDescription = value;
                    OnPropertyChanged(nameof(settingFieldNameDescription));
                }
            }
        }

        private string _settingFieldNameDescriptionOrder;
        public string settingFieldNameDescriptionOrder
        {
            get => _settingFieldNameDescriptionOrder;
            set
            {
                if (_settingFieldNameDescriptionOrder != value)
                {
                    _settingFieldNameDescriptionOrder = value;
                    OnPropertyChanged(nameof(settingFieldNameDescriptionOrder));
                }
            }
        }

        /// <summary>
        /// Plain field with no change notification.
        /// </summary>
        int settingWageTypeDefault;

        private string _settingWageTypesVisible;
        public string settingWageTypesVisible
        {
            get => _settingWageTypesVisible;
            set
            {
                if (_settingWageTypesVisible != value)
                {
                    _settingWageTypesVisible = value;
                    OnPropertyChanged(nameof(settingWageTypesVisible));
                }
            }
        }

        /// <summary>
        /// Switching this setting off also sets TimeFromIsEnabled to false before the setting's own
        /// change event is raised; switching it on does not enable TimeFromIsEnabled again.
        /// </summary>
        public bool settingEditTime
        {
            get => _settingEditTime;
            set
            {
                if (_settingEditTime != value)
                {
                    _settingEditTime = value;
                    if (!_settingEditTime)
                    {
                        TimeFromIsEnabled = false;
                    }
                    OnPropertyChanged(nameof(settingEditTime));
                }
            }
        }

        private string _settingWageGroup1Name;
        /// <summary>
        /// The getter replaces a null backing value with an empty string and stores it without
        /// raising an event, so readers never receive null. Unlike groups 2 and 3, this setter
        /// stores null as given; the next read turns it into an empty string.
        /// </summary>
        public string settingWageGroup1Name
        {
            get
            {
                if(_settingWageGroup1Name == null)
                {
                    _settingWageGroup1Name = string.Empty;
                }
                return _settingWageGroup1Name;
            }
            set
            {
                if (_settingWageGroup1Name != value)
                {
                    _settingWageGroup1Name = value;
                    OnPropertyChanged(nameof(settingWageGroup1Name));
                }
            }
        }

        private string _settingWageGroup2Name;
        /// <summary>
        /// The setter maps null to an empty string before storing it. Example: when the stored
        /// value is "" and null is assigned, the check sees "" != null, stores "" again and raises
        /// a change event although the visible value is unchanged.
        /// </summary>
        public string settingWageGroup2Name
        {
            get
            {
                if (_settingWageGroup2Name == null)
                {
                    _settingWageGroup2Name = string.Empty;
                }
                return _settingWageGroup2Name;
            }
            set
            {
                if (_settingWageGroup2Name != value)
                {
                    if(value == null)
                    {
                        value = "";
                    }
                    _settingWageGroup2Name = value;
                    OnPropertyChanged(nameof(settingWageGroup2Name));
                }
            }
        }

        private string _settingWageGroup3Name;
        /// <summary>
        /// Behaves like settingWageGroup2Name: a null read or write becomes an empty string, and
        /// assigning null over "" still raises a change event.
        /// </summary>
        public string settingWageGroup3Name
        {
            get 
            {
                if(_settingWageGroup3Name == null)
                {
                    _settingWageGroup3Name = string.Empty;
                }
                return _settingWageGroup3Name; 
            }
            set
            {
                if (_settingWageGroup3Name != value)
                {
                    if (value == null)
                    {
                        value = "";
                    }
                    _settingWageGroup3Name = value;
                    OnPropertyChanged(nameof(settingWageGroup3Name));
                }
            }
        }

        private bool _settingCheckBoxBillable;
        public bool settingCheckBoxBillable
        {
            get => _settingCheckBoxBillable;
            set
            {
                if (_settingCheckBoxBillable != value)
                {
                    _settingCheckBoxBillable = value;
                    OnPropertyChanged(nameof(settingCheckBoxBillable));
                }
            }
        }

        private bool _settingCheckBoxAfterEffort;
        public bool settingCheckBoxAfterEffort
        {
            get => _settingCheckBoxAfterEffort;
            set
            {
                if (_settingCheckBoxAfterEffort != value)
                {
                    _settingCheckBoxAfterEffort = value;
                    OnPropertyChanged(nameof(settingCheckBoxAfterEffort));
                }
            }
        }

        private bool _settingDeleteWage;
        public bool settingDeleteWage
        {
            get => _settingDeleteWage;
            set
            {
                if (_settingDeleteWage != value)
                {
                    _settingDeleteWage = value;
                    OnPropertyChanged(nameof(settingDeleteWage));
                }
            }
        }

        /// <summary>
        /// None of these four members raise a change event: the first is a public field and the
        /// other three are plain auto-properties.
        /// </summary>
        public bool settingSetAmountOrderToDuration;
        public bool settingWageInfoAsNumericInput { get; set; }
        public bool settingWageInfoOrderAsNumericInput { get; set; }
        public decimal settingMinAmountOrder { get; set; }

        private bool _settingCompletion;
        /// <summary>
        /// Raises the change event on every assignment, even when the value is unchanged.
        /// </summary>
        public bool SettingCompletion
        {
            get => _settingCompletion;
            set
            {
                _settingCompletion = value;
                OnPropertyChanged(nameof(SettingCompletion));
            }
        }


        /// <summary>
        /// Visibility flag for the delete button, kept separately from settingDeleteWage.
        /// </summary>
        private bool _deleteWageButtonIsVisible;
        public bool DeleteWageButtonIsVisible 
        {
            get => _deleteWageButtonIsVisible;
            set
            {
                if (_deleteWageButtonIsVisible != value)
                {
                    _deleteWageButtonIsVisible = value;
                    OnPropertyChanged(nameof(DeleteWageButtonIsVisible));
                }
            }
        }

        /// <summary>
        /// The three IsWageGroupNDisplay flags raise their change event on every assignment, with
        /// no equality check.
        /// </summary>
        private bool _isWageGroup1Display;
        public bool IsWageGroup1Display
        {
            get => _isWageGroup1Display;
            set
            {
                _isWageGroup1Display = value;
                OnPropertyChanged(nameof(IsWageGroup1Display));
            }
        }

        private bool _isWageGroup2Display;
        public bool IsWageGroup2Display
        {
            get => _isWageGroup2Display;
            set
            {
                _isWageGroup2Display = value;
                OnPropertyChanged(nameof(IsWageGroup2Display));
            }
        }

        private bool _isWageGroup3Display;
        public bool IsWageGroup3Display
        {
            get => _isWageGroup3Display;
            set
            {
                _isWageGroup3Display = value;
                OnPropertyChanged(nameof(IsWageGroup3Display));
            }
        }

        /// <summary>
        /// Width value for the wage group name column; the setter stores any int without range
        /// checks.
        /// </summary>
        private int _wageGroupNameColumnWidth;
        public int WageGroupNameColumnWidth
        {
            get => _wageGroupNameColumnWidth;
            set
            {
                if (_wageGroupNameColumnWidth != value)
                {
                    _wageGroupNameColumnWidth = value;
                    OnPropertyChanged(nameof(WageGroupNameColumnWidth));
                }
            }
        }

        /// <summary>
        /// A list with exactly two entries lets Wage1GroupIsChecked act as a toggle between the
        /// entry with Id 0 and the entry with a positive Id.
        /// </summary>
        public ObservableCollection<WageGroup> Wage1Groups
        {
            get => _wage1Groups;
            set
            {
                if (_wage1Groups != value)
                {
                    _wage1Groups = value;
                    OnPropertyChanged(nameof(Wage1Groups));
                }
            }
        }

        /// <summary>
        /// A list with exactly two entries lets Wage2GroupIsChecked act as a toggle, as described
        /// for Wage1Groups.
        /// </summary>
        public ObservableCollection<WageGroup> Wage2Groups
        {
            get => _wage2Groups;
            set
            {
                if (_wage2Groups != value)
                {
                    _wage2Groups = value;
                    OnPropertyChanged(nameof(Wage2Groups));
                }
            }
        }

        /// <summary>
        /// A list with exactly two entries lets Wage3GroupIsChecked act as a toggle, as described
        /// for Wage1Groups.
        /// </summary>
        public ObservableCollection<WageGroup> Wage3Groups
        {
            get => _wage3Groups;
            set
            {
                if (_wage3Groups != value)
                {
                    _wage3Groups = value;
                    OnPropertyChanged(nameof(Wage3Groups));
                }
            }
        }

        private WageGroup _selectedWage2Group;
        /// <summary>
        /// The getter never returns null: a null backing value is replaced by a new empty
        /// WageGroup, stored without notification. The setter raises its change event first and
        /// then runs ExecutePossiblyMandatoryFieldsChangedCommand, so the mandatory-field check
        /// sees the new selection.
        /// </summary>
        public WageGroup SelectedWage2Group
        {
            get
            {
                if (_selectedWage2Group == null)
                {
                    _selectedWage2Group = new WageGroup();
                }
                return _selectedWage2Group;
            }
            set
            {
                if (_selectedWage2Group != value)
                {
                    _selectedWage2Group = value;
                    OnPropertyChanged(nameof(SelectedWage2Group));
                    ExecutePossiblyMandatoryFieldsChangedCommand();
                }
            }
        }

        /// <summary>
        /// Private auto-property used as the backing store for Wage2GroupIsChecked.
        /// </summary>
        private bool? _wage2GroupIsChecked { get; set; }

        /// <summary>
        /// Acts as a checkbox over a two-entry Wage2Groups list: true selects the first entry with
        /// Id &gt; 0, false selects the entry with Id 0. Example: entries with Ids 0 and 5 give Id
        /// 5 for true and Id 0 for false. If no entry matches, null is assigned and the getter then
        /// returns a fresh WageGroup. A null value, a null list or any other count leaves the
        /// selection unchanged. The change event is always raised, after any selection change.
        /// </summary>
        public bool? Wage2GroupIsChecked
        {
            get => _wage2GroupIsChecked;
            set
            {
                _wage2GroupIsChecked = value;
                if (_wage2GroupIsChecked != null && Wage2Groups != null && Wage2Groups.Count == 2)
                {
                    if (_wage2GroupIsChecked == true)
                    {
                        SelectedWage2Group = Wage2Groups.Where(i => i.Id > 0).FirstOrDefault();
                    }
                    else
                    {
                        SelectedWage2Group = Wage2Groups.Where(i => i.Id == 0).FirstOrDefault();
                    }
                }
                OnPropertyChanged(nameof(Wage2GroupIsChecked));
            }
        }

        private WageGroup _selectedWage1Group;
        /// <summary>
        /// Same contract as SelectedWage2Group: reads never return null, and a change notifies
        /// before the mandatory-field check runs.
        /// </summary>
        public WageGroup SelectedWage1Group
        {
            get
            {
                if (_selectedWage1Group == null)
                {
                    _selectedWage1Group = new WageGroup();
                }
                return _selectedWage1Group;
            }
            set
            {
                if (_selectedWage1Group != value)
                {
                    _selectedWage1Group = value;
                    OnPropertyChanged(nameof(SelectedWage1Group));
                    ExecutePossiblyMandatoryFieldsChangedCommand();
                }
            }
        }

        private bool? _wage1GroupIsChecked { get; set; }

        /// <summary>
        /// Same toggle rule as Wage2GroupIsChecked, applied to Wage1Groups and SelectedWage1Group;
        /// it only takes effect when Wage1Groups holds exactly two entries.
        /// </summary>
        public bool? Wage1GroupIsChecked
        {
            get => _wage1GroupIsChecked;
            set
            {
                _wage1GroupIsChecked = value;
                if (_wage1GroupIsChecked != null && Wage1Groups != null && Wage1Groups.Count == 2)
                {
                    if (_wage1GroupIsChecked == true)
                    {
                        SelectedWage1Group = Wage1Groups.Where(i => i.Id > 0).FirstOrDefault();
                    }
                    else
                    {
                        SelectedWage1Group = Wage1Groups.Where(i => i.Id == 0).FirstOrDefault();
                    }
                }
                OnPropertyChanged(nameof(Wage1GroupIsChecked));
            }
        }

        private WageGroup _selectedWage3Group;
        /// <summary>
        /// Same contract as SelectedWage2Group: reads never return null, and a change notifies
        /// before the mandatory-field check runs.
        /// </summary>
        public WageGroup SelectedWage3Group
        {
            get
            {
                if (_selectedWage3Group == null)
                {
                    _selectedWage3Group = new WageGroup();
                }
                return _selectedWage3Group;
            }
            set
            {
                if (_selectedWage3Group != value)
                {
                    _selectedWage3Group = value;
                    OnPropertyChanged(nameof(SelectedWage3Group));
                    ExecutePossiblyMandatoryFieldsChangedCommand();
                }
            }
        }

        private bool? _wage3GroupIsChecked { get; set; }

        /// <summary>
        /// Same toggle rule as Wage2GroupIsChecked, applied to Wage3Groups and SelectedWage3Group.
        /// </summary>
        public bool? Wage3GroupIsChecked
        {
            get => _wage3GroupIsChecked;
            set
            {
                _wage3GroupIsChecked = value;
                if (_wage3GroupIsChecked != null && Wage3Groups != null && Wage3Groups.Count == 2)
                {
                    if (_wage3GroupIsChecked == true)
                    {
                        SelectedWage3Group = Wage3Groups.Where(i => i.Id > 0).FirstOrDefault();
                    }
                    else
                    {
                        SelectedWage3Group = Wage3Groups.Where(i => i.Id == 0).FirstOrDefault();
                    }
                }
                OnPropertyChanged(nameof(Wage3GroupIsChecked));
            }
        }

        private ObservableCollection<WageGroup> _wageGroups;
        /// <summary>
        /// Unlike AllOrders, the getter stores the collection it creates, so later reads return the
        /// same instance and added items are kept.
        /// </summary>
        public ObservableCollection<WageGroup> WageGroups
        {
            get
            {
                if (_wageGroups == null)
                {
                    _wageGroups = new ObservableCollection<WageGroup>();
                }
                return _wageGroups;
            }
            set
            {
                if (_wageGroups != value)
                {
                    _wageGroups = value;
                    OnPropertyChanged(nameof(WageGroups));
                }
            }
        }


        /// <summary>
        /// The *PickerIsOpen flags below each track whether one picker is shown; each setter
        /// notifies only on a change and has no other effect.
        /// </summary>
        private bool _wageTypePickerIsOpen;

        public bool WageTypePickerIsOpen
        {
            get => _wageTypePickerIsOpen;
            set
            {
                if (_wageTypePickerIsOpen != value)
                {
                    _wageTypePickerIsOpen = value;
                    OnPropertyChanged(nameof(WageTypePickerIsOpen));
                }
            }
        }

        private bool _wageGroup1PickerIsOpen;

        public bool WageGroup1PickerIsOpen
        {
            get => _wageGroup1PickerIsOpen;
            set
            {
                if (_wageGroup1PickerIsOpen != value)
                {
                    _wageGroup1PickerIsOpen = value;
                    OnPropertyChanged(nameof(WageGroup1PickerIsOpen));
                }
            }
        }

        private bool _wageGroup2PickerIsOpen;

        public bool WageGroup2PickerIsOpen
        {
            get => _wageGroup2PickerIsOpen;
            set
            {
                if (_wageGroup2PickerIsOpen != value)
                {
                    _wageGroup2PickerIsOpen = value;
                    OnPropertyChanged(nameof(WageGroup2PickerIsOpen));
                }
            }
        }

        private bool _wageGroup3PickerIsOpen;

        public bool WageGroup3PickerIsOpen
        {
            get => _wageGroup3PickerIsOpen;
            set
            {
                if (_wageGroup3PickerIsOpen != value)
                {
                    _wageGroup3PickerIsOpen = value;
                    OnPropertyChanged(nameof(WageGroup3PickerIsOpen));
                }
            }
        }

        private bool _appointmentStatePickerIsOpen;
        public bool AppointmentStatePickerIsOpen
        {
            get => _appointmentStatePickerIsOpen;
            set
            {
                if (_appointmentStatePickerIsOpen != value)
                {
                    _appointmentStatePickerIsOpen = value;
                    OnPropertyChanged(nameof(AppointmentStatePickerIsOpen));
                }
            }
        }

        /// <summary>
        /// Public field holding the partial groups of all orders; the SelectedOrderModel setter
        /// filters it per order and reads its Count whenever a non-null order is selected, so it
        /// must not be null at that point.
        /// </summary>
        public List<OrderPartialGroupModel> AllOrderPartialGroups;

        private ObservableCollection<OrderPartialGroupModel> _orderPartialGroups;
        /// <summary>
        /// Filled only by the SelectedOrderModel setter in this class; it is null until the first
        /// non-null order is selected.
        /// </summary>
        public ObservableCollection<OrderPartialGroupModel> OrderPartialGroups
        {
            get => _orderPartialGroups;
            set
            {
                if (_orderPartialGroups != value)
                {
                    _orderPartialGroups = value;
                    OnPropertyChanged(nameof(OrderPartialGroups));
                }
            }
        }

        OrderPartialGroupModel _selectedOrderPartialGroup;
        /// <summary>
        /// A null group or the Id 0 placeholder clears OrderPartialGroupButtonName; any other group
        /// puts its Name there, and that setter in turn re-runs the mandatory-field check.
        /// </summary>
        public OrderPartialGroupModel SelectedOrderPartialGroup
        {
            get => _selectedOrderPartialGroup;
            set
            {
                if (_selectedOrderPartialGroup != value)
                {
                    _selectedOrderPartialGroup = value;
                    if (_selectedOrderPartialGroup == null || _selectedOrderPartialGroup.Id == 0)
                    {
                        OrderPartialGroupButtonName = "";
                    }
                    else
                    {
                        OrderPartialGroupButtonName = _selectedOrderPartialGroup.Name;
                    }
                    OnPropertyChanged(nameof(SelectedOrderPartialGroup));
                }
            }
        }

        private bool _orderPartialGroupPickerIsOpen;
        public bool OrderPartialGroupPickerIsOpen
        {
            get => _orderPartialGroupPickerIsOpen;
            set
            {
                if (_orderPartialGroupPickerIsOpen != value)
                {
                    _orderPartialGroupPickerIsOpen = value;
                    OnPropertyChanged(nameof(OrderPartialGroupPickerIsOpen));
                }
            }
        }
        private string _orderPartialGroupButtonName;
        /// <summary>
        /// Unlike the wage group setters, this one runs
        /// ExecutePossiblyMandatoryFieldsChangedCommand before raising its own change event, so the
        /// check runs while bindings still show the old text.
        /// </summary>
        public string OrderPartialGroupButtonName
        {
            get => _orderPartialGroupButtonName;
            set
            {
                if(_orderPartialGroupButtonName != value)
                {
                    _orderPartialGroupButtonName = value;
                    ExecutePossiblyMandatoryFieldsChangedCommand();
                    OnPropertyChanged(nameof(OrderPartialGroupButtonName));
                }
            }
        }

        private Appointment appointmentFromWage;
        /// <summary>
        /// The reference is compared with !=, so assigning the same Appointment again raises
        /// nothing.
        /// </summary>
        public Appointment AppointmentFromWage
        {
            get => appointmentFromWage;
            set
            {
                if (appointmentFromWage != value)
                {
                    appointmentFromWage = value;
                    OnPropertyChanged(nameof(AppointmentFromWage));
                }
            }
        }

        private DateTime _calendarSelectedDate;

        /// <summary>
        /// On a new date the steps run in this order: store the date, refresh the button text,
        /// reload wages, then, when not initializing, with an active team whose GarrilixId is
        /// non-zero and a non-null selection list, refresh team member selection; the date's change
        /// event is raised last. Assigning the same date skips all of these steps, so wages are not
        /// reloaded.
        /// </summary>
        public DateTime CalendarSelectedDate
        {
            get
            {
                return _calendarSelectedDate;
            }
            set
            {
                if (_calendarSelectedDate != value)
                {
                    _calendarSelectedDate = value;
                    setSelectDateButtonName();
                    LoadWages();
                    if (!IsInitializing && ActiveTeam != null && ActiveTeam.GarrilixId != 0 && SelectedTeamMembersForBooking != null)
                    {
                        // Team-Mitglieder für Auswahl setzen => setzt AlleTeamMitglieder in SubView auf Active
                        UpdateTeamMembersForSelection();
                    }
                    OnPropertyChanged(nameof(CalendarSelectedDate));
                }
            }
        }

        public string _selectDateButtonName;
        /// <summary>
        /// When the field is null or empty, the getter calls setSelectDateButtonName and then
        /// returns the field, so the result depends on that call having written it; the field is
        /// also public and can be changed directly, which raises no event.
        /// </summary>
        public string SelectDateButtonName
        {
            get
            {
                if (string.IsNullOrEmpty(_selectDateButtonName))
                {
                    setSelectDateButtonName();
                }
                return _selectDateButtonName;
            }
            set
            {
                if (_selectDateButtonName != value)
                {
                    _selectDateButtonName = value;
                    OnPropertyChanged(nameof(SelectDateButtonName));
                }
            }
        }

        /// <summary>
        /// Public field with no change notification.
        /// </summary>
        public string _selectDateString;
        int _customerInternalState;

        /// <summary>
        /// The fields from here to the end only hold state; none raises a change event by itself.
        /// </summary>
        private ObservableCollection<Wage> _existingWagesForSelectedDate;

        private bool _isNavigationFromEditProofOfPerformance;

        private bool _orderSelectionIsVisible;

        private string _title;
        /// <summary>
        /// _wageToEdit and OriginalWageToEdit are separate references; OriginalWageToEdit is a
        /// public field and raises no event when it is assigned.
        /// </summary>
        private WageModel _wageToEdit;
        public WageModel OriginalWageToEdit;
        private string _selectedTeamMembersDescriptionLabel;
        private bool teamMembersIsVisible;
        private string setTeamMembersButtonText;
        private bool selectAllTeamMembersButtonIsEnabled;
        private bool selectNoTeamMembersButtonIsEnabled;
        private string searchedTeamMembersText;
        private int activeTeamTeamMembersCount;
        private string _teamTitle;
        private bool _teamLeaderIsSelected;
        private string messageText;
        private ObservableCollection<AppointmentState> appointmentStates;
        private AppointmentState selectedAppointmentState;
        private string _amountOrderString;
        private string _amountString;
        private ObservableCollection<CustomTextBlock> _customTextBlocks;
        private ObservableCollection<OrderModel> _orders;
        private OrderModel _selectedOrderListItem;
        private string _ordersHeader;
        /// <summary>
        /// These object collections stay null until they are assigned.
        /// </summary>
        private ObservableCollection<object> _startTimeCollection;
        private ObservableCollection<object> _endTimeCollection;
        private string _timeFromEntryString;
        private string _timeToEntryString;
        private ObservableCollection<object> _pickerStartTime;
        private ObservableCollection<object> _pickerEndTime;
        /// <summary>
        /// Public field, so it can be changed without raising any event.
        /// </summary>
        public string _wageTypeButtonName;
        private int wageTypePickerWidth;
        private bool _checkBoxBillableIsVisible;
        private bool _checkBoxAfterEffortIsVisible;
        private bool _amountEditorIsVisible;
        private bool _durationIsVisible;
        private bool _isWageTimeType;
        private bool _fieldBillingIsVisible;
        private bool _isWageNumericType;
        private string _activOrder;
        /// <summary>
        /// Both TimeSpan fields start at TimeSpan.Zero until they are assigned.
        /// </summary>
        private TimeSpan _timeFrom;
        private TimeSpan _timeTo;
        private string _dateString;
        private string _info;
        private string _infoOrder;
        private string _description;
        private string _descriptionOrder;
        /// <summary>
        /// _duration starts at 0 until it is assigned.
        /// </summary>
        private decimal _duration;
        private string _durationErrorText;
        /// <summary>
        /// These error and enabled flags start as false until they are assigned.
        /// </summary>
        private bool _durationError;
        private bool _mandatoryFieldsError;
        private bool _bookingButtonIsEnabled;
        private bool _timeFromPickerIsOpen;
        private bool _timeToPickerIsOpen;
        private bool _amountUnitIsVisible;
        private bool _isWageOnAppointment;

    }
}
