/*
 * Declares a bindable ItemWidth grid length on the scheduler view, which defaults to
 * GridLength.Star when nothing sets it.
 */
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulerView : ContentView
    {
        public static BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth), typeof(GridLength), typeof(SchedulerView), GridLength.Star);
        public GridLength ItemWidth
        {
            // Reads through the bindable property, so bound or styled values are returned.
            get => (GridLength)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        public SchedulerView()
        {
            // Loads the compiled XAML before any named element is used.
            InitializeComponent();
        }

    }
}
