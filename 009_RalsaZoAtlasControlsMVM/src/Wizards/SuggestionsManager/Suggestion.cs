/*
 * One saved suggestion list: its title and its table lists, one per connection.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager
{
    public class Suggestion
    {
        public Suggestion(string title, List<AtlasDataSourceList> list)
        {
            Title = title;
            List = list;
        }

        public string Title { get; set; }

        public List<AtlasDataSourceList> List { get; }
    }
}
