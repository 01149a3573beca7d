/*
 * Builds the action view's controls in code and binds them by path strings taken from
 * MainViewModel member names, so they resolve against whatever BindingContext the view has;
 * nothing here sets that context. BuildActionLayout fills a vertical stack with feature buttons
 * and archive buttons, places it in mainGrid, and wires the order info grid, the scan button and
 * the busy indicator. The two helpers build each kind of button.
 */
using NortaTro.ViewModels;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;

namespace NortaTro.Views
{
    public partial class ActionView : ContentView
    {
        #region Methods

        private void BuildActionLayout()
        {
            var actionStack = new StackLayout();

            // Buttons stack in the order added: these five feature buttons first, then the three
            // archive buttons further down.
            actionStack.Children.Add(CreateActionButton("Neue Buchung", nameof(MainViewModel.NewWageButtonClickedCommand), nameof(MainViewModel.LicenseWage)));
            actionStack.Children.Add(CreateActionButton("Lieferscheine", nameof(MainViewModel.GoToDeliveryNotesViewButtonClicked), nameof(MainViewModel.LicenseDeliveryNote)));
            actionStack.Children.Add(CreateActionButton("Regieberichte", nameof(MainViewModel.GoToProofOfPerformanceViewButtonClicked), nameof(MainViewModel.LicenseProofOfPerformance)));
            actionStack.Children.Add(CreateActionButton("Dokumentation", nameof(MainViewModel.GoToDocuButtonClicked), nameof(MainViewModel.LicenseDocumentation)));
            actionStack.Children.Add(CreateActionButton("Abschnitte", nameof(MainViewModel.NavigateToOrderPartialGroupsButtonClicked), nameof(MainViewModel.LicenseOrderPartialGroups)));

            var orderInfoTap = new TapGestureRecognizer();
            // A tap anywhere on the order info grid runs the bound command; no command parameter
            // is set.
            orderInfoTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MainViewModel.NavigateToActiveOrderButtonClicked));
            OrderInfoGrid.GestureRecognizers.Add(orderInfoTap);

            scanButton.SetBinding(IsVisibleProperty, nameof(MainViewModel.NfcIsAvailable));
            scanButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.NfcScanStaffButtonClicked));
            // Busy state and visibility both follow DeviceIsListening, so the indicator appears
            // only while the device is listening.
            scanningIndicator.SetBinding(SfBusyIndicator.IsBusyProperty, nameof(MainViewModel.DeviceIsListening));
            scanningIndicator.SetBinding(IsVisibleProperty, nameof(MainViewModel.DeviceIsListening));

            actionStack.Children.Add(CreateDmsButton(nameof(MainViewModel.settingDMSCallName1), nameof(MainViewModel.settingDMSCall1)));
            actionStack.Children.Add(CreateDmsButton(nameof(MainViewModel.settingDMSCallName2), nameof(MainViewModel.settingDMSCall2)));
            actionStack.Children.Add(CreateDmsButton(nameof(MainViewModel.settingDMSCallName3), nameof(MainViewModel.settingDMSCall3)));

            // Added without a row or column, so the stack lands in cell 0,0 of mainGrid.
            mainGrid.Children.Add(actionStack);

            var documentNumberLabel = new Label();
            // These paths are literal strings rather than nameof, so renaming a property breaks
            // them without a compile error.
            documentNumberLabel.SetBinding(Label.TextProperty, "ActiveOrderModel.DocumentNumber");
            // Arguments are column then row: number at 0,0, subject at 0,1, icon at 1,0.
            OrderInfoGrid.Children.Add(documentNumberLabel, 0, 0);

            var subjectLabel = new Label();
            subjectLabel.SetBinding(Label.TextProperty, "ActiveOrderModel.Subject");
            OrderInfoGrid.Children.Add(subjectLabel, 0, 1);

            var subTypeIconLabel = new Label();
            subTypeIconLabel.SetBinding(Label.TextProperty, "ActiveOrderModel.SubTypeIcon");
            OrderInfoGrid.Children.Add(subTypeIconLabel, 1, 0);
        }

        private static Button CreateActionButton(string text, string commandPath, string licensePath)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, commandPath);
            // One license flag drives both visibility and enabled state.
            button.SetBinding(IsVisibleProperty, licensePath);
            button.SetBinding(IsEnabledProperty, licensePath);
            return button;
        }

        private static Button CreateDmsButton(string namePath, string callPath)
        {
            var button = new Button();
            button.SetBinding(Button.TextProperty, namePath);
            // All archive buttons share one command; the bound call value passed as parameter
            // tells them apart.
            button.SetBinding(Button.CommandProperty, nameof(MainViewModel.OpenDocumentOrderArchiveCommand));
            button.SetBinding(Button.CommandParameterProperty, callPath);

            // Hides the button only when the call value equals the empty string; a null value does
            // not match, so the button stays visible.
            var hideWhenEmpty = new DataTrigger(typeof(Button))
            {
                Binding = new Binding(callPath),
                Value = string.Empty
            };
            hideWhenEmpty.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            button.Triggers.Add(hideWhenEmpty);

            return button;
        }
        #endregion
    }
}
