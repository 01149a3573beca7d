/*
 * Loads the active order's non-deleted documentations into per-parent lists in _children, each
 * sorted by DocuNumber. Every move edits only those lists; ShowRows then walks them depth first
 * into the flat Docus list, with the numbers the rows would get. SaveAsync walks the same lists
 * again and writes parent and number to each documentation whose place changed. It then syncs when
 * no offline mode is active, and goes back. Each row lives in exactly one list, and ParentKey and
 * Siblings rely on this.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.Data.Entities;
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
    /// Reorders the documentations of the active order (DocuReorderView): up and down among its
    /// siblings, left to become a sibling of its parent, right to go below the documentation
    /// above it. Saving renumbers them (1, 2, … and 1.1, 1.2, … below a parent) and stores those
    /// that changed.
    /// </summary>
    public class DocuReorderViewModel : ViewModelBase
    {
        #region VARIABLES
        private readonly DocuDataService _docuDataService;
        private readonly SyncDataService _syncDataService;

        /// <summary>
        /// The ordered rows below each parent (local id; 0 for the main documentations).
        /// </summary>
        private Dictionary<int, List<DocuSortModel>> _children = new Dictionary<int, List<DocuSortModel>>();
        #endregion

        #region CONSTRUCTOR
        public DocuReorderViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            DocuDataService docuDataService, SyncDataService syncDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _docuDataService = docuDataService;
            _syncDataService = syncDataService;
        }
        #endregion

        #region COMMANDS
        public ICommand DocuMoveUpCommand => new Command(() => Move(-1));
        public ICommand DocuMoveDownCommand => new Command(() => Move(1));
        public ICommand DocuMoveLeftCommand => new Command(() => MoveLeft());
        public ICommand DocuMoveRightCommand => new Command(() => MoveRight());
        public ICommand SaveCommand => new Command(async () => await SaveAsync());
        #endregion

        #region PROPERTIES
        private ObservableCollection<DocuSortModel> _docus = new ObservableCollection<DocuSortModel>();
        public ObservableCollection<DocuSortModel> Docus
        {
            get => _docus;
            set => SetProperty(ref _docus, value);
        }

        private DocuSortModel _selectedDocu;
        public DocuSortModel SelectedDocu
        {
            get => _selectedDocu;
            set
            {
                // SetProperty returns false for an unchanged value, so the button states are
                // raised only on a real change; ShowRows raises them itself.
                if (SetProperty(ref _selectedDocu, value))
                    RaiseButtonStates();
            }
        }

        /// <summary>
        /// Reading these searches all lists through ParentKey and Siblings each time.
        /// </summary>
        public bool UpButtonEnabled => SelectedDocu != null && Siblings(SelectedDocu).IndexOf(SelectedDocu) > 0;
        public bool DownButtonEnabled => SelectedDocu != null && Siblings(SelectedDocu).IndexOf(SelectedDocu) < Siblings(SelectedDocu).Count - 1;
        public bool LeftButtonEnabled => SelectedDocu != null && ParentKey(SelectedDocu) != 0;
        /// <summary>
        /// Moving right needs a row above on the same level to become the parent, which is the same
        /// condition as moving up.
        /// </summary>
        public bool RightButtonEnabled => UpButtonEnabled;
        #endregion

        #region LOAD
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            try
            {
                // An active order id that is not a number gives 0.
                int.TryParse(App.activeOrderId, out int garrilixOrderId);
                // Deleted documentations are left out, so they are neither shown nor renumbered.
                List<Docu> docus = (await _docuDataService.GetAllDocus(garrilixOrderId, false)).Where(i => !i.Deleted).ToList();

                // A documentation whose parent is not among the loaded ones goes to the main
                // level, key 0. Ties in DocuNumber are broken by Id: ids 5 and 7, both with
                // DocuNumber 1 under parent 3, come out 5 then 7.
                _children = docus
                    .Select(i => new DocuSortModel { Docu = i })
                    .GroupBy(i => i.Docu.ParentId.HasValue && docus.Any(p => p.Id == i.Docu.ParentId) ? i.Docu.ParentId.Value : 0)
                    .ToDictionary(g => g.Key, g => g.OrderBy(i => i.Docu.DocuNumber).ThenBy(i => i.Docu.Id).ToList());
                ShowRows();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Throws if the row is in no list. Each row is in exactly one list, so the first match is
        /// the only one.
        /// </summary>
        private int ParentKey(DocuSortModel row) => _children.First(i => i.Value.Contains(row)).Key;

        private List<DocuSortModel> Siblings(DocuSortModel row) => _children[ParentKey(row)];

        /// <summary>
        /// Creates and stores an empty list for a parent without children, so callers can add to
        /// it. As a result, ShowRows leaves an entry for every row.
        /// </summary>
        private List<DocuSortModel> Children(int parentId) => _children.TryGetValue(parentId, out var list) ? list : (_children[parentId] = new List<DocuSortModel>());

        /// <summary>
        /// Lists the rows as a tree, each with the number it will get, indented by its depth.
        /// </summary>
        private void ShowRows()
        {
            var rows = new List<DocuSortModel>();
            void Add(int parentId, string parentNumber, int level)
            {
                int position = 0;
                foreach (DocuSortModel row in Children(parentId))
                {
                    // For example, main rows A and B, with A's children C and D, give "1 A", "
                    // 1.1 C", "    1.2 D" and "2 B".
                    string number = parentNumber == null ? $"{++position}" : $"{parentNumber}.{++position}";
                    row.SortDescription = new string(' ', level * 4) + $"{number} {row.Docu.Subject}";
                    rows.Add(row);
                    // Recursing under the row's own id lists its children right after it, depth
                    // first.
                    Add(row.Docu.Id, number, level + 1);
                }
            }
            Add(0, null, 0);

            // The selection is set again after Docus is replaced, so the moved row stays selected.
            // RaiseButtonStates follows because the setter raises nothing when the value is
            // unchanged.
            DocuSortModel selected = SelectedDocu;
            Docus = new ObservableCollection<DocuSortModel>(rows);
            SelectedDocu = selected;
            RaiseButtonStates();
        }

        private void RaiseButtonStates()
        {
            OnPropertyChanged(nameof(UpButtonEnabled));
            OnPropertyChanged(nameof(DownButtonEnabled));
            OnPropertyChanged(nameof(LeftButtonEnabled));
            OnPropertyChanged(nameof(RightButtonEnabled));
        }
        #endregion

        #region MOVE
        private void Move(int step)
        {
            if (SelectedDocu == null)
                return;

            List<DocuSortModel> siblings = Siblings(SelectedDocu);
            int index = siblings.IndexOf(SelectedDocu);
            // A step past either end of the sibling list does nothing.
            if (index + step < 0 || index + step >= siblings.Count)
                return;

            siblings.RemoveAt(index);
            siblings.Insert(index + step, SelectedDocu);
            ShowRows();
        }

        /// <summary>
        /// The row leaves its parent and follows it as its sibling.
        /// </summary>
        private void MoveLeft()
        {
            if (!LeftButtonEnabled)
                return;

            int parentId = ParentKey(SelectedDocu);
            // Finds the parent row by its local id across all lists.
            DocuSortModel parent = _children.SelectMany(i => i.Value).First(i => i.Docu.Id == parentId);
            List<DocuSortModel> parentSiblings = Siblings(parent);

            Siblings(SelectedDocu).Remove(SelectedDocu);
            // The row is inserted right after its former parent, so a row at 1.2 becomes 2 and the
            // former 2 becomes 3. Its own children stay under it, because they are keyed by its
            // id.
            parentSiblings.Insert(parentSiblings.IndexOf(parent) + 1, SelectedDocu);
            ShowRows();
        }

        /// <summary>
        /// The row goes below the row above it on its level, as its last child.
        /// </summary>
        private void MoveRight()
        {
            if (!RightButtonEnabled)
                return;

            List<DocuSortModel> siblings = Siblings(SelectedDocu);
            // The previous sibling becomes the parent, and the row goes last among its children.
            // For example, row 2 moved below a row 1 that has 1.1 and 1.2 becomes 1.3, and its own
            // children move with it.
            DocuSortModel newParent = siblings[siblings.IndexOf(SelectedDocu) - 1];

            siblings.Remove(SelectedDocu);
            Children(newParent.Docu.Id).Add(SelectedDocu);
            ShowRows();
        }
        #endregion

        #region SAVE
        /// <summary>
        /// Gives every documentation the parent and number of its place and stores those that
        /// changed.
        /// </summary>
        private async Task SaveAsync()
        {
            IsBusy = true;
            try
            {
                async Task SaveLevel(Docu parent)
                {
                    int position = 0;
                    // The main level uses key 0 with a null parent.
                    foreach (DocuSortModel row in Children(parent?.Id ?? 0))
                    {
                        Docu docu = row.Docu;
                        int docuNumber = ++position;
                        // Built from the parent's Number as just written, because a parent is
                        // saved before its children are walked.
                        string number = parent == null ? $"{docuNumber}" : $"{parent.Number}.{docuNumber}";
                        // Only a changed parent, position or number causes a write. A
                        // documentation whose parent was not loaded gets a null ParentId here and
                        // is saved.
                        if (docu.ParentId != parent?.Id || docu.DocuNumber != docuNumber || docu.Number != number)
                        {
                            docu.ParentId = parent?.Id;
                            // The server parent id is also taken from the parent, so both parent
                            // ids stay in step.
                            docu.GarrilixParentId = parent?.GarrilixId;
                            docu.DocuNumber = docuNumber;
                            docu.Number = number;
                            await _docuDataService.SaveDocu(docu);
                        }
                        await SaveLevel(docu);
                    }
                }
                await SaveLevel(null);

                // Changes are sent to the server right away only when no offline mode is active.
                if (!ConnectionState.AnyOfflineModeIsActive())
                    await _syncDataService.SyncToGarrilixMobile();

                // Goes back only when the saves and any sync finish without an exception.
                // Otherwise the catch logs the error, the page stays open, and the saves made
                // before the error are kept.
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
