/*
 * Builds the wages page and binds it to the view model declared in the page's XAML resources.
 */
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using System.Net.Http.Headers;
using System.Net.Http;
using Acr.UserDialogs;
using NortaTro.Common;
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WagesView : ContentPage
    {
        public WagesView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which loads those resources; if the entry isn't a
            // WagesViewModel, the as cast leaves BindingContext null.
            BindingContext = (this.Resources["DetailPageViewModel"] as WagesViewModel);
        }
    }
}
