// Stand-in for Syncfusion's ToggleButton (Syncfusion.Buttons.XForms), the base of SfCheckBox: the checked
// state, bindable two-way by default.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class ToggleButton : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(ToggleButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ToggleButton)b).OnIsCheckedChanged());

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        protected virtual void OnIsCheckedChanged()
        {
        }
    }
}
