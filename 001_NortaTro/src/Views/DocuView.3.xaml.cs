using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NortaTro.Models;
using NortaTro.ViewModels;
using NortaTro.Services;
using Xamarin.Essentials;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocuView : ContentPage
    {
    }
}
