/*
 * A Xamarin.Forms page for entering wages, bound to a view model resolved from the locator, with a
 * wage settings section, picker bindings and a title view added in code. Depending on view model
 * settings, two editors switch to the numeric keyboard and clear any text that does not parse as a
 * decimal. While the page is visible, it forwards keyboard listener messages to the view model and
 * watches its property changes. Once IsInitializing turns false, it rebuilds the time pickers'
 * columns, may hide the home button, and adds or removes the team members grid. Back presses are
 * passed to the view model and never reach the platform's default handling.
 */
using System;
using System.Collections.ObjectModel;
using NortaTro.Helpers;
using NortaTro.Services.KeyboardListener;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WagesView : ContentPage
    {
        private WagesViewModel viewModel;

        public WagesView()
        {
            InitializeComponent();
            // The binding context and the field hold the same instance, so XAML bindings and
            // code-behind calls act on one view model.
            BindingContext = viewModel = ViewModelLocator.Resolve<WagesViewModel>();
            // This runs after InitializeComponent because mainStackLayout exists only once the
            // XAML is loaded.
            mainStackLayout.Children.Add(CreateWageSettingsSection());
            InitializePickerBindings();

            if (Device.Idiom == TargetIdiom.Phone)
            {
                viewModel.RestrictOrientation();
            }

            //title view to display amounts
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, "", false));

            //numeric keyboard for Editors that are for numeric values only
            if (viewModel.settingWageInfoAsNumericInput)
            {
                InfoTextEditor.Keyboard = Keyboard.Numeric;
                // The handler is attached only when the setting is on, so otherwise the editor
                // accepts any text.
                InfoTextEditor.TextChanged += InfoTextEditor_TextChanged;
            }
            if (viewModel.settingWageInfoOrderAsNumericInput)
            {
                InfoOrderTextEditor.Keyboard = Keyboard.Numeric;
                InfoOrderTextEditor.TextChanged += InfoOrderTextEditor_TextChanged;
            }
        }

        //when numeric input is up then you can only input numbers
        //when text is put on the Editor not from the numeric keyboard and it contains a non-numeric character then we set it to null
        private void InfoTextEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            //should be able to clear the input...
            if (string.IsNullOrEmpty(InfoTextEditor.Text))
            {
                return;
            }
            //try to parse to check if its a valid number otherwise reset editor
            if (!decimal.TryParse(InfoTextEditor.Text.TrimEnd('.', ',').Replace('.', ','), out decimal valueNumber))
            {
                // Setting Text to null raises TextChanged again, and that second call ends at the
                // empty check. For example, "12.5." is trimmed to "12.5" and becomes "12,5", which
                // parses only where the current culture reads the comma as the decimal separator;
                // "abc" fails and clears the editor.
                InfoTextEditor.Text = null;
            }
        }
        /// <summary>
        /// Applies the same trimming, separator swap and clearing rules to the order editor.
        /// </summary>
        private void InfoOrderTextEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(InfoOrderTextEditor.Text))
            {
                return;
            }
            if (!decimal.TryParse(InfoOrderTextEditor.Text.TrimEnd('.', ',').Replace('.', ','), out decimal valueNumber))
            {
                InfoOrderTextEditor.Text = null;
            }
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the change of IsInitializing to false matters here; all other property
            // notifications are ignored.
            if(e.PropertyName == "IsInitializing" && !viewModel.IsInitializing)
            {
                if(viewModel.IsNavigationFromEditProofOfPerformance)
                {
                    HideHomeButton();
                }

                //set minutes in datetimepicker (time from, time to)
                if (TimeRounding.settingRoundingTimeFrom)
                {
                    int minutes = TimeRounding.settingRoundingToMinutes;
                    // The picker's items are rebuilt as two columns, the existing hours and then
                    // minutes generated from the rounding step, so each picker is changed only
                    // when its own rounding setting is on.
                    ObservableCollection<object> minuteObjectsTimeFrom = TimeFromPicker.PopulateMinutes(minutes);
                    ObservableCollection<object> hoursMinutesObjectsTimeFrom = new ObservableCollection<object>();
                    hoursMinutesObjectsTimeFrom.Add(TimeFromPicker.Hours);
                    hoursMinutesObjectsTimeFrom.Add(minuteObjectsTimeFrom);
                    TimeFromPicker.ItemsSource = hoursMinutesObjectsTimeFrom;
                }
                if (TimeRounding.settingRoundingTimeTo)
                {
                    int minutes = TimeRounding.settingRoundingToMinutes;
                    ObservableCollection<object> minuteObjectsTimeTo = TimeToPicker.PopulateMinutes(minutes);
                    ObservableCollection<object> hoursMinutesObjectsTimeTo = new ObservableCollection<object>();
                    hoursMinutesObjectsTimeTo.Add(TimeToPicker.Hours);
                    hoursMinutesObjectsTimeTo.Add(minuteObjectsTimeTo);
                    TimeToPicker.ItemsSource = hoursMinutesObjectsTimeTo;
                }

                if (viewModel.TeamMembersIsVisible)
                {
                    // A new grid is built each time initialization finishes; when team members are
                    // hidden, null removes the grid.
                    WagesTeamMembersView.Content = new WagesViewTeamMembersGrid();
                }
                else
                {
                    WagesTeamMembersView.Content = null;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Open detail views are closed first, and only when CloseDetailViews returns false
            // does the view model handle the back navigation.
            if (!viewModel.CloseDetailViews()) viewModel.BackButtonPressed();

            return true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // The toolbar back button follows the same path as the hardware back button.
            OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            // These subscriptions are added on every appearance and removed in OnDisappearing, so
            // handlers do not pile up when the page is shown again.
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
            MessagingCenter.Unsubscribe<ViewModelBase, string>(this, "HideHomeButton");
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnDisappearing();
        }

        public void HideHomeButton()
        {
            // The new title view differs from the constructor's only in its third argument.
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, false, true, "", false));
        }
    }
}
