/*
 * A reusable view with a heading label; the Title property holds the heading text and copies it
 * onto that label.
 */
using NortaTro.Models;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAddressView : ContentView
    {

        string _title;

        public SelectAddressView()
        {
            InitializeComponent();
        }


        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                // A null or empty value is still stored in _title, but the label keeps whatever
                // text it showed before.
                if (!string.IsNullOrEmpty(value))
                {
                    titleLabel.Text = value;
                }
            }
        }
    }
}
