using Syncfusion.XForms.RichTextEditor;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// L1: the rich-text editor's toolbar button item (003).
    /// </summary>
    public class RichTextEditorTests
    {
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
