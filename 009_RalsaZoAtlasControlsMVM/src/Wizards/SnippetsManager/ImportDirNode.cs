/*
 * Represents a folder picked in the snippet wizards; it is built from a directory and a display
 * name, with null as the base's third argument, and is used only to choose a snippet location.
 */
using System.IO;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    /// <summary>
    /// This object represents a directory in the import-wizard. It
    /// is created manually, depending on the location of the snippet, when
    /// exporting a snippet - and needs not be persisted anywhere. It
    /// is purely for navigational purposes in the wizard, to be able to 
    /// promt for a location of the snippet.
    /// </summary>
    public class ImportDirNode : DirNode
    {

        public ImportDirNode(DirectoryInfo dir, string name)
            : base(dir, name, null)
        {

        }
    }
}
