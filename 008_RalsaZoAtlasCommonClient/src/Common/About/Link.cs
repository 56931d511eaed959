/*
 * Describes one About-dialog entry, which either opens a URL or runs a supplied command.
 * VisitUrlCommand picks between them: when Url is empty it returns the stored command (null for
 * URL-only links), and otherwise it builds a new command that starts Url through Process.Start.
 */
using System.Diagnostics;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.CommonClient.Common.About
{
    public class Link
    {
        public Link(string title, string url)
        {
            Title = title;
            Url = url;
        }
        
        public Link(string title, RelayCommand relayCommand)
        {
            Title = title;
            RelayCommand = relayCommand;
        }

        public string Title { get; }
        public string Url { get; }

        public RelayCommand RelayCommand { get; }
        public RelayCommand VisitUrlCommand
        {
            get
            {
                if (string.IsNullOrEmpty(Url)) return RelayCommand;
                return new RelayCommand(() => { Process.Start(Url); });
            }
        }
    }
}
