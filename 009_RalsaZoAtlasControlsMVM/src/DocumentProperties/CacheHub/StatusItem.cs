/*
 * A label and value pair; both strings are stored as given, null included, and later changes raise
 * no notification.
 */
namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.CacheHub
{
    public class StatusItem
    {
        public string Label { get; set; }
        public string Value { get; set; }

        public StatusItem(string label, string value)
        {
            Label = label;
            Value = value;
        }
    }
}
