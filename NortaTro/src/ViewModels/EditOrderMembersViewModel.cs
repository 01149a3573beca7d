/*
 * Loads an order's members together with the list of member types, lets the user find an address
 * in an overlay and add it as a new member, change or remove members, and then save.
 * InitializeAsync has to run first because it sets OrderToEdit and OrderMembers, and the add,
 * delete and save handlers read both without checking for null. A removed member whose assignment
 * is already stored waits in _removedOrderMembers until save. Save deletes those first, then
 * copies each remaining member's edited values onto its assignment and inserts or updates it by
 * Id, and only then navigates home.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Edits the members of an order (EditOrderMembersView, opened with the order): adds addresses
    /// from the address search (SelectAddressView), changes type, function, info and the preferred
    /// entries, removes members. Saving stores the member rows and queues them for the server.
    /// </summary>
    public class EditOrderMembersViewModel : ViewModelBase
    {
        // Fields
        private OrderModel _orderToEdit;
        /// <summary>
        /// Bound to the member list; InitializeAsync replaces the whole collection, and the add and
        /// delete handlers then change it in place.
        /// </summary>
        private ObservableCollection<MemberModel> _orderMembers;
        private List<MemberType> _memberTypes;
        /// <summary>
        /// Holds only members whose assignment has a positive Id. Deleting in the UI writes
        /// nothing; these rows are deleted from storage when the user saves.
        /// </summary>
        private List<MemberModel> _removedOrderMembers = new List<MemberModel>();
        private string _searchedAddressText;
        private string _searchInfoString;
        private ObservableCollection<ReducedAddressModel> _addresses;
        private ReducedAddressModel _selectedAddress;
        /// <summary>
        /// The address search overlay. ShowOverlay hands back the view, which is stored here, so
        /// opening the overlay again reuses the same view.
        /// </summary>
        private SelectAddressView selectAddressView;

        // Services
        private OrderDataService _orderDataService { get; }
        private ComObjectDataService _comObjectDataService { get; }

        public EditOrderMembersViewModel(
            IDialogService dialogService,
            INavigationService navigationService,
            IHttpRequestService httpRequestService,
            IMessageService messageService,
            LogService logService,
            OrderDataService orderDataService,
            ComObjectDataService comObjectDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _orderDataService = orderDataService;
            _comObjectDataService = comObjectDataService;
        }

        #region --- Attributes ---
        public OrderModel OrderToEdit
        {
            get => _orderToEdit;
            set
            {
                _orderToEdit = value;
                OnPropertyChanged(nameof(OrderToEdit));
            }
        }
        public ObservableCollection<MemberModel> OrderMembers
        {
            get => _orderMembers;
            set
            {
                _orderMembers = value;
                OnPropertyChanged(nameof(OrderMembers));
            }
        }
        public List<MemberType> MemberTypes
        {
            get => _memberTypes;
            set
            {
                _memberTypes = value;
                OnPropertyChanged(nameof(MemberTypes));
            }
        }
        public string SearchedAddressText
        {
            get => _searchedAddressText;
            set
            {
                _searchedAddressText = value;
                OnPropertyChanged(nameof(SearchedAddressText));
            }
        }
        public string SearchInfoString
        {
            get => _searchInfoString;
            set
            {
                _searchInfoString = value;
                OnPropertyChanged(nameof(SearchInfoString));
            }
        }
        public ObservableCollection<ReducedAddressModel> Addresses
        {
            get => _addresses;
            set
            {
                _addresses = value;
                OnPropertyChanged(nameof(Addresses));
            }
        }
        public ReducedAddressModel SelectedAddress
        {
            get => _selectedAddress;
            set
            {
                _selectedAddress = value;
                OnPropertyChanged(nameof(SelectedAddress));
            }
        }
        #endregion

        #region --- Tasks / Commands ---
        /// <summary>
        /// Each get of these expression-bodied properties builds a new Command instance.
        /// </summary>
        public ICommand SelectAddressButtonClicked => new Command(() => selectAddressView = ShowOverlay(selectAddressView));
        public ICommand SearchAddress => new Command(async () => await ExecuteSearchAddress());
        public ICommand SetAddressButtonClicked => new Command(async () => await ExecuteSetAddressButtonClicked());
        public ICommand DeleteOrderMemberButtonClickedCommand => new Command<MemberModel>(ExecuteDeleteOrderMemberButtonClicked);
        public ICommand SaveOrderMembers => new Command(async () => await ExecuteSaveOrderMembers());
        #endregion

        #region --- Methods ---
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            try
            {
                // If navigationData is not an OrderModel, OrderToEdit is null. Reading its
                // GarrilixId then throws, the catch logs it, and OrderMembers stays unset.
                OrderToEdit = navigationData as OrderModel;
                MemberTypes = await _orderDataService.GetMemberTypesAsync();

                List<MemberModel> members = await _orderDataService.GetOrderMembersAsync(OrderToEdit.GarrilixId);
                // The type shown has to be one of the choices of the type box.
                foreach (MemberModel member in members)
                    member.MemberType = MemberTypes.FirstOrDefault(i => i.GarrilixId == member.MemberType?.GarrilixId);
                OrderMembers = new ObservableCollection<MemberModel>(members);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            // Reached after the catch as well, so a failed load still clears the busy state.
            IsBusy = false;
        }
        #endregion

        #region --- UI interactions ---
        async Task ExecuteSearchAddress()
        {
            // The result replaces the whole collection. The count goes into the info text, so 3
            // hits show "3 Adressen gefunden".
            Addresses = new ObservableCollection<ReducedAddressModel>(await _comObjectDataService.SearchAddressesAsync(SearchedAddressText, false));
            SearchInfoString = Addresses.Count + " Adressen gefunden";
        }
        async Task ExecuteSetAddressButtonClicked()
        {
            // The selection is copied before SelectedAddress is cleared below; the local copy is
            // what the rest of the method works with.
            ReducedAddressModel address = SelectedAddress;
            if (address == null) return;
            SelectedAddress = null;
            // The overlay closes before the duplicate check, so it also closes when the address is
            // already a member.
            ClearOverlay();

            // An address is a member of the order only once.
            if (OrderMembers.Any(i => i.GarrilixAddressId == address.Id)) return;

            // Builds the member for a new assignment that has no Id of its own. If the service
            // returns null, nothing is added.
            MemberModel member = await _orderDataService.GetOrderMemberAsync(new DocumentOrderMemberAssign
            {
                ClientId = _clientId,
                OrderId = OrderToEdit.Id,
                GarrilixOrderId = OrderToEdit.GarrilixId,
                GarrilixAddressId = address.Id
            });
            if (member != null) OrderMembers.Add(member);
        }
        void ExecuteDeleteOrderMemberButtonClicked(MemberModel member)
        {
            // Removed from the visible list right away; only the pending-delete list decides
            // whether anything is deleted on save.
            OrderMembers.Remove(member);
            // A member that is not stored yet just leaves the list.
            if (member.OrderMemberAssign.Id > 0) _removedOrderMembers.Add(member);
        }
        async Task ExecuteSaveOrderMembers()
        {
            IsBusy = true;
            try
            {
                // Deletes run before any insert or update.
                foreach (MemberModel member in _removedOrderMembers)
                    await _orderDataService.DeleteOrderMemberAssign(member.OrderMemberAssign);
                // Cleared after the loop so that a second save does not delete the same rows
                // again.
                _removedOrderMembers.Clear();

                foreach (MemberModel member in OrderMembers)
                {
                    // The member's own assignment object is changed in place; no copy is made.
                    DocumentOrderMemberAssign assign = member.OrderMemberAssign;
                    // With no type chosen, MemberTypeId becomes null.
                    assign.MemberTypeId = member.MemberType?.GarrilixId;
                    assign.MemberFunction = member.MemberFunction;
                    assign.Info = member.Info;
                    assign.EmailList = member.EmailList;
                    // Both the local Id and the server-side GarrilixId of each preferred com
                    // object are stored, and both become null when no entry is chosen.
                    assign.PreferedEmailComObjectId = member.PreferedEmailComObject?.Id;
                    assign.GarrilixPreferedEmailComObjectId = member.PreferedEmailComObject?.GarrilixId;
                    assign.PreferedPhoneComObjectId = member.PreferedPhoneComObject?.Id;
                    assign.GarrilixPreferedPhoneComObjectId = member.PreferedPhoneComObject?.GarrilixId;

                    // An assignment Id of 0 means the row has never been stored, which is the case
                    // for members added in this session.
                    if (assign.Id == 0) await _orderDataService.InsertOrderMemberAssign(assign);
                    else await _orderDataService.UpdateOrderMemberAssign(assign);
                }
                // Reached only when every write succeeded; an exception is logged and the page
                // stays open.
                await HomeAsync(true);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            IsBusy = false;
        }
        #endregion
    }
}
