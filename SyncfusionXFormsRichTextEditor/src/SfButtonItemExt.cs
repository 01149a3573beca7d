/*
 * Builds a round toolbar button for the rich text editor. A custom button is wrapped in a padded
 * border, and each of the two reshapes itself into a circle whenever its height changes. Clicking
 * the button raises the item's event.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;

namespace Syncfusion.XForms.RichTextEditor
{
    internal class SfButtonItemExt : SfToolbarItem
    {
        #region Private Properties

        /// <summary>
        /// Border that wraps the toolbar button
        /// </summary>
        internal SfBorder  Border { get; set; } 
        #endregion

        internal SfButtonItemExt(SfRichTextEditor editor)
            : base(editor)
        {
            Button = new SfCustomButton(editor) 
            {
                BorderWidth = 1,
                TextColor = Color.FromHex("#DE333333"),
                
            };
            // Subscribed so the button reshapes itself whenever its Height changes.
            Button.PropertyChanged += Button_PropertyChanged;

            Border = new SfBorder() 
            { 
                Content = Button, 
                VerticalOptions  = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions .Center ,
                 BorderWidth = 2,
                 BorderColor = Color.Transparent,
            };

            Border.PropertyChanged+= Border_PropertyChanged;

            Border.Padding = new Thickness(2);
            // Forwards each click to RaiseEvent.
            this.Button.Clicked += (object sender, EventArgs args) =>
            {
                this.RaiseEvent();
            };
        }

        /// <summary>
        /// When the border's height changes, its width becomes the height minus 4 and its corner
        /// radius half the height; for example, a height of 40 gives a width of 36 and a radius of
        /// 20.
        /// </summary>
        void Border_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Height")
            {
                (sender as SfBorder).WidthRequest = (sender as SfBorder).Height - 4;                
                (sender as SfBorder).CornerRadius = (sender as SfBorder).Height/2;
            }
        }

        /// <summary>
        /// Keeps the button square and fully rounded: a height of 36 gives a width of 36 and a
        /// radius of 18.
        /// </summary>
        void Button_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Height")
            {
                (sender as SfButton).WidthRequest = (sender as SfButton).Height;
                (sender as SfButton).CornerRadius = (sender as SfButton).Height / 2;
            }
        }

    }   
}
