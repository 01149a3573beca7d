/*
 * Dialog-style picker centred on screen and coloured from application resources, whose width
 * follows App.pickerWidth and the AppPickerWidth dynamic resource. The width is refreshed on open
 * and on each size change, and every size change also rebuilds the footer, a grid holding one
 * styled button that closes the picker through closeCommand. Closing removes all three event
 * handlers, so later openings no longer refresh the width.
 */
using Syncfusion.SfPicker.XForms;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace NortaTro.Helpers
{
    public class DynamicSfPicker : SfPicker, INotifyPropertyChanged
    {
        private double _pickerWidth;
        public double pickerWidth
        {
            get { return _pickerWidth; }
            set { _pickerWidth = value; OnPropertyChanged("pickerWidth"); }
        }
        public ICommand closeCommand
        {
            get
            {
                // Each read builds a new Command whose only action is setting IsOpen to false.
                return new Command(() =>
                {
                    IsOpen = false;
                });
            }
        }

        public DynamicSfPicker()
        {
            PickerWidth = App.pickerWidth;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            PickerMode = PickerMode.Dialog;
            Margin = new Thickness(40, 40);
            // Requires Garrilix_blue, Garrilix_red and PickerOKButtonStyle in application
            // resources, or these casts and lookups throw.
            HeaderBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Garrilix_blue"];
            HeaderTextColor = Color.White;
            SelectedItemTextColor = (Color)Xamarin.Forms.Application.Current.Resources["Garrilix_red"];
            SelectionBackgroundColor = Color.LightGray;
            Opened += DynamicSfPicker_Opened;
            SizeChanged += DynamicSfPicker_SizeChanged;
            Closed += DynamicSfPicker_Closed;
            // Dynamic resource binding, so later changes to AppPickerWidth also resize the picker.
            this.SetDynamicResource(PickerWidthProperty, "AppPickerWidth");

            SetFooterView();
            ShowFooter = true;

        }

        private void DynamicSfPicker_Opened(object sender, System.EventArgs e)
        {
            PickerWidth = App.pickerWidth;
        }

        private void DynamicSfPicker_SizeChanged(object sender, System.EventArgs e)
        {
            PickerWidth = App.pickerWidth;
            SetFooterView();
        }

        private void DynamicSfPicker_Closed(object sender, System.EventArgs e)
        {
            this.SizeChanged -= DynamicSfPicker_SizeChanged;
            this.Closed -= DynamicSfPicker_Closed;
            this.Opened -= DynamicSfPicker_Opened;
        }

        private void SetFooterView()
        {
            Grid grid = new Grid();
            // The button gets no text or handler here; its look comes from the style and it closes
            // the picker through closeCommand.
            grid.Children.Add(new Button { Style = (Xamarin.Forms.Style)Application.Current.Resources["PickerOKButtonStyle"], Command = closeCommand });
            FooterView = grid;
        }
    }
}
