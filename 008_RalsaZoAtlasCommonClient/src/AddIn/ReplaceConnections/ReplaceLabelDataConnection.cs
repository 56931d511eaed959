/*
 * Exposes a label's connection as a renamable name; reads come from ConnectionValue and writes set
 * both Connection and ConnectionValue to the same value.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class ReplaceLabelDataConnection : IReplaceDataConnection
    {
        private LabelPresentation Label { get; }

        public ReplaceLabelDataConnection(LabelPresentation label)
        {
            Label = label;
        }

        public string Name
        {
            get => Label.ConnectionValue;
            set => Label.Connection = Label.ConnectionValue = value;
        }
    }
}
