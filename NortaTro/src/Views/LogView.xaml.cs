/*
 * Shows log entries in a grid bound to a LogViewModel taken from ViewModelLocator, along with the
 * message service used for popups. On creation it announces "AllowLandscape" through
 * MessagingCenter and sets a title view. Back presses are passed to the view model, and
 * double-tapping a row opens that entry's details in a message.
 */
using NortaTro.Services.Message;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class LogView : ContentPage
    {
        private LogViewModel viewModel;
        IMessageService MessageService;

        public LogView()
        {
            InitializeComponent();
            // The field keeps the same instance as the binding context, so back handling reaches
            // the view model the page displays.
            BindingContext = viewModel = ViewModelLocator.Resolve<LogViewModel>();
            MessageService = ViewModelLocator.Resolve<IMessageService>();

            MessagingCenter.Send<LogView>(this, "AllowLandscape");

            NavigationPage.SetTitleView(this, new Helpers.TitleViewOrderInfo(true, false, true, false, "Log", false));
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true marks the press as handled, so Xamarin.Forms skips its default pop
            // and leaves navigation to BackButtonPressed.
            return true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // The on-screen back button follows the same path as the hardware button.
            OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
        }

        private void SfDataGrid_GridDoubleTapped(object sender, Syncfusion.SfDataGrid.XForms.GridDoubleTappedEventArgs e)
        {
            var item = e.RowData as Data.Entities.Log;
            // Taps whose row data is not a Log entry are ignored.
            if (item == null)
                return;
            // The title holds the date, time and level; the body puts exception, message, class
            // and method each on its own line.
            MessageService.ShowMessage(item.Logged.ToShortDateString() + " " + item.Logged.ToShortTimeString() + " " + item.Level, "Exception: " + item.Exception + "\n" +
                                                                                                                                   "Message: " + item.Message + "\n" +
                                                                                                                                   "ClassName: " + item.ClassName + "\n" +
                                                                                                                                   "MethodeName: " + item.MethodeName);
        }
    }
}
