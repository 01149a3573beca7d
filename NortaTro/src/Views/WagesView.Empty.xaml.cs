namespace NortaTro.Views
{
    using NortaTro.Models;
    using NortaTro.Services;
    using NortaTro.Services.Resolver.Interfaces;
    using NortaTro.ViewModels;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WagesView : ContentPage
    {
    }
}
