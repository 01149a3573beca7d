/*
 * A Xamarin.Forms page that builds its XAML layout, then binds to a view model resolved through
 * ViewModelLocator.
 */
namespace NortaTro.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using NortaTro.ViewModels.Base;
    using NortaTro.ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectorUrlEntryView : ContentPage
    {
        ConnectorUrlEntryViewModel viewModel;

        public ConnectorUrlEntryView()
        {
            this.InitializeComponent();

            // This runs after InitializeComponent so the bindings declared in XAML exist, and the
            // field keeps the same instance as the binding context.
            this.BindingContext = this.viewModel = ViewModelLocator.Resolve<ConnectorUrlEntryViewModel>();
        }
    }
}
