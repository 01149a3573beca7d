// Stand-in for the Android device's screen: the visible elements of the page on top in tree order, as text,
// each with the way a finger taps it; the waiting dialog and the toasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NortaTro.Device
{
    public sealed partial class AndroidDevice
    {
        private class Row
        {
            public string Prefix;
            public Action Tap;
        }

        private class Item
        {
            public Element Element;
            public string Text;
            public string Display;
            public HashSet<string> Names = new HashSet<string>();
            public Action Tap;
            public Row Row;
        }

        /// <summary>
        /// The screen as text: the title, toolbar and each visible element of the page on top, then a waiting
        /// dialog with its buttons and the toasts.
        /// </summary>
        public string Screen() => Platform.OnUi(() =>
        {
            var text = new StringBuilder();
            var chain = PageChain();
            if (InBackground || chain.Count == 0)
                text.AppendLine(InBackground ? "(App im Hintergrund)" : "(kein Bildschirm)");
            else
                text.AppendLine("== " + chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t)) + " ==");
            var items = InBackground ? new List<Item>() : Collect();
            for (int i = 0; i < items.Count; i++)
            {
                var row = items[i].Row;
                if (row == null)
                {
                    if (items[i].Display != null)
                        text.AppendLine(items[i].Display);
                    continue;
                }
                var parts = new List<string>();
                for (; i < items.Count && items[i].Row == row; i++)
                    if (!string.IsNullOrEmpty(items[i].Display))
                        parts.Add(items[i].Display);
                i--;
                text.AppendLine(row.Prefix + string.Join(" | ", parts));
            }
            if (_dialogs.Count > 0)
                text.Append(DescribeDialog(_dialogs[_dialogs.Count - 1]));
            if (_pick != null)
                text.AppendLine("-- Auswahl offen: " + _pick.Value.Intent.Type + " --");
            foreach (var toast in Toasts)
                text.AppendLine("Toast: " + toast);
            foreach (var opened in Opened)
                text.AppendLine("Geöffnet: " + opened);
            return text.ToString();
        }, true);

        private static string DescribeDialog(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return $"-- Dialog: {alert.Title} --\n{alert.Message}\n{Buttons(alert.Accept, alert.Cancel)}\n";
                case ActionSheetArguments sheet:
                    return $"-- Auswahl: {sheet.Title} --\n{Buttons((sheet.Buttons ?? new string[0]).Append(sheet.Destruction).Append(sheet.Cancel).ToArray())}\n";
                case PromptArguments prompt:
                    return $"-- Eingabe: {prompt.Title} --\n{prompt.Message}\n({prompt.InitialValue ?? prompt.Placeholder})\n{Buttons(prompt.Accept, prompt.Cancel)}\n";
            }
            return "";
        }

        private static string Buttons(params string[] buttons) => string.Join(" ", buttons.Where(b => b != null).Select(b => "[" + b + "]"));

        #region The visible elements
        private List<Item> Collect()
        {
            var items = new List<Item>();
            var chain = PageChain();
            if (chain.Count == 0)
                return items;
            var top = chain[chain.Count - 1];
            if (NavigationPage.GetTitleView(top) is View titleView)
                Walk(titleView, null, items);
            var toolbar = new Row { Prefix = "Toolbar: " };
            foreach (var tool in chain.SelectMany(p => p.ToolbarItems))
                items.Add(new Item { Element = tool, Text = tool.Text, Display = "[" + tool.Text + "]", Row = toolbar, Tap = tool.IsEnabled ? ((IMenuItemController)tool).Activate : (Action)null });
            Walk(top, null, items);
            foreach (var group in items.Where(i => i.Row != null).GroupBy(i => i.Row))
                group.First().Text ??= string.Join(" | ", group.Select(i => i.Display).Where(d => !string.IsNullOrEmpty(d)));
            return items;
        }

        private void Walk(Element element, Row row, List<Item> items)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    Add(items, label, row, label.FormattedText?.ToString() ?? label.Text);
                    break;
                case Button button:
                    // A button that shows only an icon is named by its x:Name.
                    string buttonName = button.Text?.Any(char.IsLetterOrDigit) == true ? "" : NameOf(button);
                    Add(items, button, row, button.Text, "[" + button.Text + "]" + buttonName + (button.IsEnabled ? "" : " (inaktiv)"), button.IsEnabled ? button.SendClicked : (Action)null);
                    break;
                case ImageButton imageButton:
                    Add(items, imageButton, row, ImageName(imageButton.Source), "[" + (imageButton.StyleId ?? ImageName(imageButton.Source)) + "]", imageButton.IsEnabled ? imageButton.SendClicked : (Action)null);
                    break;
                case Image image when TapOf(image) != null:
                    Add(items, image, row, ImageName(image.Source), "[Bild " + (image.StyleId ?? ImageName(image.Source)) + "]");
                    break;
                case SearchBar search:
                    Add(items, search, row, search.Text, $"Suche{NameOf(search)}: {(string.IsNullOrEmpty(search.Text) ? "(" + search.Placeholder + ")" : search.Text)}").Names.Add(search.Placeholder ?? "");
                    break;
                case InputView input:
                    var value = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    var item = Add(items, input, row, input.Text, $"{(input is Editor ? "Text" : "Eingabe")}{NameOf(input)}: {(string.IsNullOrEmpty(value) ? "(" + input.Placeholder + ")" : value)}");
                    if (input.Placeholder != null)
                        item.Names.Add(input.Placeholder);
                    break;
                case Switch toggle:
                    Add(items, toggle, row, null, $"Schalter{NameOf(toggle)}: {(toggle.IsToggled ? "ein" : "aus")}", () => toggle.IsToggled = !toggle.IsToggled);
                    break;
                case CheckBox check:
                    Add(items, check, row, null, $"[{(check.IsChecked ? "x" : " ")}]{NameOf(check)}", () => check.IsChecked = !check.IsChecked);
                    break;
                case Picker picker:
                    Add(items, picker, row, picker.Title, $"Auswahl{NameOf(picker)} {picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "-")}");
                    var options = new Row { Prefix = "  Optionen: " };
                    for (int i = 0; i < picker.Items.Count; i++)
                    {
                        int index = i;
                        items.Add(new Item { Element = picker, Text = picker.Items[i], Display = picker.Items[i], Row = options, Tap = picker.IsEnabled ? () => picker.SelectedIndex = index : (Action)null });
                    }
                    break;
                case DatePicker date:
                    Add(items, date, row, null, $"Datum{NameOf(date)}: {date.Date.ToString(date.Format)}");
                    break;
                case ActivityIndicator busy when busy.IsRunning:
                    Add(items, busy, row, null, "(lädt …)");
                    break;
                case WebView web:
                    Add(items, web, row, null, "Webseite" + NameOf(web) + ": " + PageText(web.Source));
                    break;
                case ListView list:
                    WalkList(list, items);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, row, items);
        }

        private void WalkList(ListView list, List<Item> items)
        {
            if (list.Header is View header)
                Walk(header, null, items);
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var controller = (IListViewController)list;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    if (group.HeaderContent != null)
                        WalkCell(group.HeaderContent, null, items);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        var cell = group[i];
                        WalkCell(cell, new Row { Prefix = "- ", Tap = () => controller.NotifyRowTapped(groupIndex, index, cell) }, items);
                    }
                }
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    int index = i;
                    var cell = rows[i];
                    WalkCell(cell, new Row { Prefix = "- ", Tap = () => controller.NotifyRowTapped(index, cell) }, items);
                }
            }
            if (list.Footer is View footer)
                Walk(footer, null, items);
        }

        private void WalkCell(Cell cell, Row row, List<Item> items)
        {
            if (row != null && cell.IsEnabled)
                items.Add(new Item { Element = cell, Row = row, Tap = row.Tap });
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, row, items);
                    break;
                case TextCell textCell:
                    Add(items, textCell, row, textCell.Text);
                    Add(items, textCell, row, textCell.Detail);
                    break;
            }
        }

        private Item Add(List<Item> items, Element element, Row row, string text, string display = null, Action tap = null)
        {
            var item = new Item { Element = element, Text = text, Display = display ?? text, Row = row };
            foreach (var name in new[] { element.StyleId, element.AutomationId }.Where(n => n != null))
                item.Names.Add(name);
            bool enabled = !(element is VisualElement visual) || visual.IsEnabled;
            item.Tap = tap ?? (enabled ? TapOnTop(element) ?? TapOf(element) ?? TapBeneath(element) : null) ?? (row?.Tap);
            items.Add(item);
            return item;
        }

        /// <summary>
        /// A caption laid input-transparent over a button (a button with an icon and text on top) taps that button.
        /// </summary>
        private static Action TapBeneath(Element element)
        {
            for (var e = element; e is View view; e = e.Parent)
            {
                if (view.InputTransparent && view.Parent is Layout<View> layout)
                {
                    var button = layout.Children.TakeWhile(c => c != view).OfType<Button>().LastOrDefault();
                    return button != null && button.IsEnabled && button.IsVisible ? () => ((IButtonController)button).SendClicked() : (Action)null;
                }
            }
            return null;
        }

        /// <summary>
        /// The tap gesture on the element or the nearest parent within its row or page.
        /// </summary>
        private static Action TapOf(Element element)
        {
            for (var e = element; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                    return view.IsEnabled ? () => tap.SendTapped(view) : (Action)null;
            }
            return null;
        }

        /// <summary>
        /// The text of an HTML page as it reads; its inputs show as [name] and a signature field as [Unterschrift name].
        /// </summary>
        private static string PageText(WebViewSource source)
        {
            var html = (source as HtmlWebViewSource)?.Html ?? (source as UrlWebViewSource)?.Url ?? "";
            html = Regex.Replace(html, "<script.*?</script>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<(input|select|textarea)[^>]*name=\"([^\"]*)\"[^>]*>", " [$2] ", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<[^>]*data-signature=\"([^\"]*)\"[^>]*>", " [Unterschrift $1] ", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<[^>]*>", " ");
            return Regex.Replace(System.Net.WebUtility.HtmlDecode(html), "\\s+", " ").Trim();
        }

        /// <summary>
        /// A tap on an element that a later sibling with a tap gesture covers (same grid cell) reaches that sibling,
        /// which lies on top.
        /// </summary>
        private static Action TapOnTop(Element element)
        {
            if (!(element is View view) || !(view.Parent is Grid grid))
                return null;
            var cover = grid.Children.SkipWhile(c => c != view).Skip(1).LastOrDefault(c => c.IsVisible && !c.InputTransparent
                && Grid.GetRow(c) == Grid.GetRow(view) && Grid.GetColumn(c) == Grid.GetColumn(view) && c.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            return cover == null ? null : TapOf(cover);
        }

                private static string NameOf(Element element) => element.StyleId == null ? "" : "[" + element.StyleId + "]";

        private static string ImageName(ImageSource source) => source is FileImageSource file ? Path.GetFileNameWithoutExtension(file.File) : "Bild";
        #endregion
    }
}
