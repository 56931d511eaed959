/*
 * Holds one column's name, label and type string. CreateEntityFromListObject turns each one into
 * an entity field.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn
{
    public class LocalTableColumn
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }

        public LocalTableColumn(string name, string label, string type)
        {
            Name = name;
            Label = label;
            Type = type;
        }
    }
}
