/*
 * Sets a field's custom label and the display label derived from it, resolving non-empty labels
 * through a caller-supplied lookup.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

// ReSharper disable once CheckNamespace
namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Helper methods for NewQueryViewModel
    /// </summary>
    public static class NewQueryHelper
    {
        /// <summary>
        /// The delegate receives the connection name and the label text and returns the text to
        /// display.
        /// </summary>
        public delegate string GetLabelDelegate(string connectionName, string labelCode);

        /// <summary>
        /// Static method to set custom label
        /// </summary>
        public static void SetCustomLabel(IOutputField field, string customLabel, string labelConnectionName,
            GetLabelDelegate getLabelAction)
        {
            // A null field is ignored without error.
            if (field != null)
            {
                field.CustomLabel = customLabel;
                var customDisplayLabel = field.CustomLabel;
                // The lookup runs only for a non-empty label. For "Margin" the display label
                // becomes getLabelAction(connection, "Margin"). An empty or null label is copied
                // unchanged, as read back from the field.
                if (!string.IsNullOrEmpty(customLabel))
                {
                    customDisplayLabel = getLabelAction.Invoke(labelConnectionName, customLabel);
                }
                field.CustomDisplayLabel = customDisplayLabel;
            }
        }
    }
}
