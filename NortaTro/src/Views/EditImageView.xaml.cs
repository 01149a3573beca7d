/*
 * Hosts an image editor page whose text items can be resized through an extra toolbar sub-item.
 * Selecting a text item stores its TextSettings, unselecting clears them, and the toolbar handler
 * prompts only while a text item is stored. Back navigation, from the hardware key or the button,
 * goes to the view model, which is also the binding context.
 */
using System;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.Drawing.Infrastructure;
using NortaTro.ViewModels.Base;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;


namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditImageView : ContentPage
    {
        private EditImageViewModel viewModel;
        internal static bool isLoaded;
        private TextSettings selectedTextSettings;

        public EditImageView()
        {
            InitializeComponent();

            // The same resolved view model instance is the binding context and receives back
            // navigation.
            BindingContext = viewModel = ViewModelLocator.Resolve<EditImageViewModel>();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetTitleView(this, new Helpers.TitleViewOrderInfo(true, false, true, true, "", false));



            this.imageeditor.RotatableElements = ImageEditorElements.Text;
            this.imageeditor.ItemSelected += this.Imageeditor_ItemSelected;
            this.imageeditor.ItemUnselected += this.Imageeditor_ItemUnselected;
            this.imageeditor.ToolbarSettings.ToolbarItemSelected += this.ToolbarSettings_ToolbarItemSelected;

            // The sub-item is appended to the first toolbar item; its Name, not its Text, is what
            // the toolbar handler matches.
            var item = this.imageeditor.ToolbarSettings.ToolbarItems[0] as FooterToolbarItem;
            item.SubItems.Add(new Syncfusion.SfImageEditor.XForms.ToolbarItem() { Text = "+-", Name = "ChangeFontSize" });
        }

        private void Imageeditor_ItemUnselected(object sender, ItemUnselectedEventArgs e)
        {
            selectedTextSettings = null;
        }

        private async void ToolbarSettings_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e)
        {
            // With no text item selected, the sub-item does nothing, so the prompt never opens
            // without a target.
            if (e.ToolbarItem.Name == "ChangeFontSize" && selectedTextSettings != null)
            {
                string title = "Schriftgröße";
                string message = "Schriftgröße wählen";
                string accept = "OK";
                string cancel = "Abbrechen";
                 
                // -1 sets no length limit on the prompt input.
                var maxLength = -1;

                // The prompt is prefilled with the current size.
                var ret = await DisplayPromptAsync(title, message, accept, cancel, null, maxLength, Keyboard.Numeric, selectedTextSettings.FontSize.ToString());

                double fontSize;

                // A cancelled prompt or non-numeric input fails to parse and leaves the size
                // unchanged; "24" sets it to 24.
                if (double.TryParse(ret, out fontSize))
                {
                    selectedTextSettings.FontSize = fontSize;
                }
            } 
        }

        private void Imageeditor_ItemSelected(object sender, ItemSelectedEventArgs args)
        {
            // Selecting a non-text item keeps the previously stored text settings.
            if (args.Settings is TextSettings)
            {
                selectedTextSettings = args.Settings as TextSettings;
            }
        }


        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true stops the platform's default back navigation.
            return true;
        }

        public void BackButton_Clicked(object sender, EventArgs e)
        {
            // Reuses the hardware back path, so both routes behave the same.
            OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            
        }
    }
}
