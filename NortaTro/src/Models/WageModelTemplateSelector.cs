using Xamarin.Forms;

namespace NortaTro.Models
{
    /// <summary>
    /// Row template of a wage list: quantity bookings (not a time booking) get SalesDataTemplate,
    /// with the lock icon once an amount is proofed; time bookings with a proofed amount get
    /// AmountProofedDataTemplate, which shows that amount; everything else DataTemplate.
    /// </summary>
    public class WageModelTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DataTemplate { get; set; }
        public DataTemplate SalesDataTemplate { get; set; }
        public DataTemplate AmountProofedDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is WageModel wage))
                return DataTemplate;

            if (!wage.IsWageTimeType)
                return SalesDataTemplate;

            return wage.AmountProofed.GetValueOrDefault() != 0 ? AmountProofedDataTemplate : DataTemplate;
        }
    }
}
