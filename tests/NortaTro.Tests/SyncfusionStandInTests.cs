using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// The rules of the combo box, check box and chip group stand-ins and of the rich-text editor's toolbar
    /// item, driven through their buttons as the device taps them.
    /// </summary>
    public class SyncfusionStandInTests
    {
        private class Country
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// The visible views under root, in tree order.
        /// </summary>
        private static IEnumerable<T> Views<T>(Element root) => ((IElementController)root).LogicalChildren
            .Where(c => !(c is VisualElement { IsVisible: false }))
            .SelectMany(c => new[] { c }.Concat(Views<Element>(c)))
            .OfType<T>();

        private static void Tap(Element root, string text) => Views<Button>(root).Single(b => b.Text == text).SendClicked();

        private static readonly Country[] Countries = { new Country { Name = "Austria" }, new Country { Name = "Germany" }, new Country { Name = "Italy" } };

        [Fact]
        public void ComboBox_filters_by_typed_text_and_selects_the_tapped_item()
        {
            var combo = new SfComboBox { DataSource = Countries, DisplayMemberPath = "Name", IsEditableMode = true };
            int changes = 0;
            combo.SelectionChanged += (s, e) => changes++;

            combo.Text = "AL";
            Assert.Equal(new[] { "Italy" }, Views<Button>(combo).Select(b => b.Text).Where(t => t != "▼"));

            Tap(combo, "Italy");
            Assert.Same(Countries[2], combo.SelectedItem);
            Assert.Equal("Italy", combo.Text);
            Assert.Equal(1, changes);
            Assert.Equal(new[] { "▼" }, Views<Button>(combo).Select(b => b.Text));

            Tap(combo, "▼");
            Assert.Equal(3, Views<Button>(combo).Count(b => b.Text != "▼"));
        }

        [Fact]
        public void ComboBox_in_token_mode_collects_the_tapped_items_and_drops_them_by_their_cross()
        {
            var combo = new SfComboBox { DataSource = Countries, DisplayMemberPath = "Name", MultiSelectMode = MultiSelectMode.Token, IsSelectedItemsVisibleInDropDown = false };
            Tap(combo, "▼");
            Tap(combo, "Germany");
            Tap(combo, "Austria");

            Assert.Equal(new[] { Countries[1], Countries[0] }, ((IEnumerable)combo.SelectedItem).Cast<Country>());
            Assert.Equal(new[] { "Italy" }, Views<Button>(combo).Select(b => b.Text).Where(t => t != "▼" && t != "✕"));

            Views<Button>(combo).First(b => b.Text == "✕").SendClicked();
            Assert.Equal(new[] { Countries[0] }, ((IEnumerable)combo.SelectedItem).Cast<Country>());
        }

        [Fact]
        public void CheckBox_tap_toggles_and_runs_the_command_while_a_bound_change_only_raises_StateChanged()
        {
            int commands = 0, states = 0;
            var checkBox = new SfCheckBox { Text = "Verteiler", Command = new Command(() => commands++) };
            checkBox.StateChanged += (s, e) => states++;

            Views<CheckBox>(checkBox).Single().IsChecked = true;
            Assert.True(checkBox.IsChecked);
            Assert.Equal((1, 1), (commands, states));

            checkBox.SetValue(ToggleButton.IsCheckedProperty, false);
            Assert.False(Views<CheckBox>(checkBox).Single().IsChecked);
            Assert.Equal((1, 2), (commands, states));
        }

        [Fact]
        public void ChipGroup_shows_a_chip_per_item_and_its_cross_removes_the_item()
        {
            var recipients = new ObservableCollection<Country>(Countries);
            var chips = new SfChipGroup { DisplayMemberPath = "Name", ItemsSource = recipients };

            Views<Button>(chips).Where(b => b.Text == "✕").ElementAt(1).SendClicked();
            Assert.Equal(new[] { "Austria", "Italy" }, recipients.Select(c => c.Name));
            recipients.Add(new Country { Name = "Spain" });
            Assert.Equal(new[] { "Austria", "Italy", "Spain" }, Views<Button>(chips).Select(b => b.Text).Where(t => t != "✕"));
        }

        [Fact]
        public void ToolbarButtonItem_is_round_once_laid_out_and_raises_its_event_on_a_click()
        {
            var item = new SfButtonItemExt(new SfRichTextEditor());
            int clicks = 0;
            item.Clicked += (s, e) => clicks++;

            // without a platform a layout places no children, so the button is placed as the border would place it
            item.Border.Layout(new Rectangle(0, 0, 40, 40));
            item.Button.Layout(new Rectangle(2, 2, 36, 36));
            Assert.Equal((36d, 20d), (item.Border.WidthRequest, item.Border.CornerRadius));
            Assert.Equal((36d, 18d), (item.Button.WidthRequest, item.Button.CornerRadius));

            item.Button.SendClicked();
            Assert.Equal(1, clicks);
        }
    }
}
