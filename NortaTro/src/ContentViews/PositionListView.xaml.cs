/*
 * Shows a titled grid of positions with edit, sign, print, mail and create-document buttons, which
 * the host page configures through write-only properties that forward to the named XAML controls.
 * The price column is shown only for a MaterialRecordViewModel context that does not hide article
 * prices.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionListView : ContentView
    {
        public Command EditBtnCommand { set { EditBtn.Command = value; } }

        public Command SignBtnCommand { set { SignBtn.Command = value; } }

        public Command PrintBtnCommand { set { PrintBtn.Command = value; } }
        public bool PrintBtnIsEnabled { set { PrintBtn.IsEnabled = value; } }

        public Command MailBtnCommand { set { MailBtn.Command = value; } }
        public bool MailBtnIsVisible { set { MailBtn.IsVisible = value; } }

        public Command CreateDocuFromPopBtnCommand { set { CreateDocuFromPopBtn.Command = value; } }
        public bool CreateDocuFromPopBtnIsVisible { set { CreateDocuFromPopBtn.IsVisible = value; } }

        /// <summary>
        /// Any collection the grid accepts can be passed; nothing is copied here.
        /// </summary>
        public object Positions { set { PosDataGrid.ItemsSource = value; } }
        public string Title { set { TitleLbl.Text = value; } }

        public PositionListView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null or different context fails the `is` check and hides the column; the setting
            // is read only when the context changes.
            PricePerColumn.IsHidden = !(BindingContext is ViewModels.MaterialRecordViewModel) || (BindingContext as ViewModels.MaterialRecordViewModel).SettingHideArticlePrice;
        }
    }
}
