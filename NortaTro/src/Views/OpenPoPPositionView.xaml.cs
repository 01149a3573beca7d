using NortaTro.Models;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class OpenPoPPositionView : ContentView
	{
        private EditProofOfPerformanceViewModel viewModel;

        public OpenPoPPositionView()
		{
			InitializeComponent ();

            viewModel = ViewModelLocator.Resolve<EditProofOfPerformanceViewModel>();

            // Subscribe after InitializeComponent, since the named boxes exist only from then on.
            onlyDelNotePos.CheckedChanged += FilterCheckBoxCheckedChanged;
            onlyWages.CheckedChanged += FilterCheckBoxCheckedChanged;
            onlyWagesAfterEffort.CheckedChanged += FilterCheckBoxCheckedChanged;
        }

        /// <summary>
        /// Setting IsChecked below raises CheckedChanged again, so this handler re-enters for each
        /// box it changes. Every pass clears the selection and re-applies the filters.
        /// </summary>
        void FilterCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Do any work necessary, e.g. wipe out selection!
            SelectNoPossiblePositions_ButtonClicked(sender, EventArgs.Empty);

            // The comparisons below rely on StyleId holding each box's x:Name.
            var checkBox = (CheckBox)sender;
            var styleId = checkBox.StyleId;
            
            // If "only wages" or "only wages after effort" are checked, then "only delivery note positions" gets unchecked and vice versa
            if (((styleId == "onlyWages" && onlyWages.IsChecked) || (styleId == "onlyWagesAfterEffort" && onlyWagesAfterEffort.IsChecked)) && onlyDelNotePos.IsChecked)
            {
                onlyDelNotePos.IsChecked = false;
            }

            if (styleId == "onlyWages" && !onlyWages.IsChecked && onlyWagesAfterEffort.IsChecked) //uncheck onlyWagesAfterEffort
            {
                onlyWagesAfterEffort.IsChecked = false;
            }

            // Extra-effort wages are a subset of wages, so this filter needs the wage filter on.
            // Unchecking wages clears it above.
            if (styleId == "onlyWagesAfterEffort" && onlyWagesAfterEffort.IsChecked && !onlyWages.IsChecked) //check onlyWages
            {
                onlyWages.IsChecked = true;
            }

            EvaluatePossitionsFilters();
        }

        /// <summary>
        /// Precedence is material only first, then extra-effort wages, then all wages, else the
        /// full list. An id of 0 or less counts as absent.
        /// </summary>
        void EvaluatePossitionsFilters()
        {
            bool checkOnlyDelNotePos = onlyDelNotePos.IsChecked;
            bool checkOnlyWages = onlyWages.IsChecked;
            bool checkonlyWagesAfterEffort = onlyWagesAfterEffort.IsChecked;

            if (checkOnlyDelNotePos)
            {
                onlyWages.IsChecked = false;
                onlyWagesAfterEffort.IsChecked = false;

                PossiblePopPositionsDataGrid.ItemsSource = viewModel.PossiblePoPPositions.Where(i => i.DeliveryNotePositionId > 0);
            }
            else
            {
                if (checkOnlyWages)
                {
                    onlyDelNotePos.IsChecked = false;

                    if (checkonlyWagesAfterEffort)
                    {
                        onlyWages.IsChecked = true;
                        onlyDelNotePos.IsChecked = false;
                        PossiblePopPositionsDataGrid.ItemsSource = viewModel.PossiblePoPPositions.Where(i => (i.WageId > 0 && i.WageAfterEffort));
                    }
                    else
                    {
                        PossiblePopPositionsDataGrid.ItemsSource = viewModel.PossiblePoPPositions.Where(i => i.WageId > 0);
                    }
                }
                else
                {
                    PossiblePopPositionsDataGrid.ItemsSource = viewModel.PossiblePoPPositions;
                }
            }
        }

        void SelectNoPossiblePositions_ButtonClicked(object sender, EventArgs e)
        {
            PossiblePopPositionsDataGrid.ClearSelection();
        }

        void SelectAllPossiblePositions_ButtonClicked(object sender, EventArgs e)
        {
            PossiblePopPositionsDataGrid.SelectAll();
        }

        /// <summary>
        /// With nothing selected, numbering still runs and the overlay still closes.
        /// </summary>
        void AddPositions_ButtonClicked(object sender, EventArgs e)
        {
            // Copy the selection first. The loop removes each item from SelectedItems, and
            // enumerating that live collection while changing it would fail.
            var possiblePositions = new List<object>(PossiblePopPositionsDataGrid.SelectedItems); 

            // Every selected row must be a ProofOfPerformancePositionModel, or this cast throws.
            foreach (ProofOfPerformancePositionModel pos in possiblePositions)
            {
                // Remove item from DataGrid SelectedItems property
                PossiblePopPositionsDataGrid.SelectedItems.Remove(pos);

                // Remove from PossiblePoPPositions list of the viewmodel
                viewModel.PossiblePoPPositions.Remove(pos);

                // Remove item from DataGrid SelectedItems list of the viewmodel
                viewModel.PossiblePositionsDataGridSelectedItems.Remove(pos);

                // Add to ProofOfPerformancePositions List of the viewmodel (list that gets presented in the PoP Positions datagrid)
                viewModel.ProofOfPerformancePositions.Add(pos);
            }

            // Re-apply the active filters so the grid no longer lists the added rows
            EvaluatePossitionsFilters();

            // Auto assign position numbers
            viewModel.ExecuteAutoAssignPositionNumbers();

            // Hide this content view
            viewModel.OverlayIsVisible = false;
        }
	}
}
