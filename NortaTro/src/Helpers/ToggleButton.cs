/*
 * Keeps the toggle state in a bindable property, so clicks and bindings both go through one change
 * callback.
 */
using System;
using Xamarin.Forms;

namespace NortaTro.Helpers
{
    /// <summary>
    /// A button that switches IsToggled on every click and raises Toggled.
    /// </summary>
    public class ToggleButton : Button
    {
        /// <summary>
        /// Toggled is raised from the change callback, so it also fires when code or a binding sets
        /// IsToggled. It does not fire when the value does not change. TwoWay lets a click write
        /// back to the source.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(ToggleButton), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).Toggled?.Invoke(bindable, new ToggledEventArgs((bool)newValue)));

        public event EventHandler<ToggledEventArgs> Toggled;

        public ToggleButton()
        {
            Clicked += (sender, e) => IsToggled = !IsToggled;
        }

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }
    }
}
