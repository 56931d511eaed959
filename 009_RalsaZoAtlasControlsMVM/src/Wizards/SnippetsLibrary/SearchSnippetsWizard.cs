/*
 * Plain containers for grouped snippet search results: a workspace group holds folder groups, and
 * each folder group holds its snippet nodes.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SearchWorkspaceGroup
    {
        public string Label { get; set; }
        public List<SnippetFolderGroup> Groups { get { return _groups; } }
        /// <summary>
        /// The lists are created once and exposed without setters, so callers fill them by adding
        /// items, not by replacing the list.
        /// </summary>
        private readonly List<SnippetFolderGroup> _groups = new List<SnippetFolderGroup>();
    }

    public class SnippetFolderGroup
    {
        public SnippetFolderGroup(string label, ISnippetFolderGroupCallback callback)
        {
            Label = label;
            Callback = callback;
        }

        public ISnippetFolderGroupCallback Callback { get; set; }
        private string _label;
        /// <summary>
        /// A null label is stored as given but always reads back as an empty string.
        /// </summary>
        public string Label { get { return _label ?? string.Empty; } set { _label = value; } }
        private readonly List<SnippetNode2> _snippets = new List<SnippetNode2>();
        public List<SnippetNode2> Snippets { get { return _snippets; } }
        public bool IsTopLevel { get; set; }
    }
}
