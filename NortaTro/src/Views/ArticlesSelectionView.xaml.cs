/*
 * Page that binds to a view-model instance resolved from the locator, sizes picker columns from
 * it, and forwards back presses and keyboard messages to it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NortaTro.ViewModels;
using NortaTro.Helpers;
using Syncfusion.SfPicker.XForms;
using NortaTro.ViewModels.Base;
using NortaTro.Services.KeyboardListener;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlesSelectionView : ContentPage
    {
        ArticlesSelectionViewModel viewModel;

        public ArticlesSelectionView()
        {
            InitializeComponent();

            // The same resolved instance serves as BindingContext and as the field the handlers
            // call, so bindings and code-behind share one state.
            BindingContext = viewModel = ViewModelLocator.Resolve<ArticlesSelectionViewModel>();

            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, "", false));

            viewModel.RestrictOrientation();
        }

        /// <summary>
        /// Each size change animates the picker to full scale over 250 ms.
        /// </summary>
        private void SfPicker_SizeChanged(object sender, EventArgs e)
        {
            (sender as SfPicker).ScaleTo(1, 250);
        }

        private void SfPicker_OnColumnLoaded(object sender, ColumnLoadedEventArgs e)
        {
            e.ColumnWidth = Convert.ToInt32(viewModel.PickerWidth);
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true marks the press handled, so the page is not popped by default and
            // navigation is left to the view model.
            return true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // The on-screen button takes the same path as the hardware back press.
            OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            // Keyboard messages reach the view model only between appearing and disappearing,
            // since OnDisappearing removes this subscription.
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
        }
    }
}
