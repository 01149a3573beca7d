using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryNotePositionsView : ContentView
    {
        public DeliveryNotePositionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the column that marks positions taken over into a proof of performance.
        /// </summary>
        public bool LockedIconColumnIsHidden
        {
            get { return LockedIconColumn.IsHidden; }
            set { LockedIconColumn.IsHidden = value; }
        }

        /// <summary>
        /// Shows the button that makes a delivery note of the positions (material record).
        /// </summary>
        public bool SaveAndProceedIsVisible
        {
            get { return SaveAndProceedButton.IsVisible; }
            set { SaveAndProceedButton.IsVisible = value; }
        }

        /// <summary>
        /// While a field of the position editor has the focus (and the keyboard is up), the
        /// buttons above it give way.
        /// </summary>
        public void RearrangeEditPositionView(bool isEditing)
        {
            ButtonsLayout.IsVisible = !isEditing;
        }

        public void RearrangeEditPositionViewAmount(bool isEditing)
        {
            RearrangeEditPositionView(isEditing);
        }
    }
}
