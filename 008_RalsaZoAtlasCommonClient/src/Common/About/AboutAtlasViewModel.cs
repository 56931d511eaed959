/*
 * Backs the About dialog. It exposes a title, description, version, build date and a list of
 * links, and Show opens it as a fixed-size modal window. The OK command calls a callback given at
 * construction, and Show passes the window's Close method as that callback. The last link opens
 * the third-party notices dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using static RalsaZo.Atlas.Common.PCL.Constants;

namespace RalsaZo.Atlas.CommonClient.Common.About
{
    public class AboutAtlasViewModel : ViewModelBase
    {
        public List<Link> Links { get; } = new List<Link>();

        public AboutAtlasViewModel(string title, string description, Action okCallback)
        {
            OkCallback = okCallback;
            // If title equals the fixed prefix, the result is that prefix alone. Otherwise the
            // prefix and the title are joined with a space, so "Atlas Client" gets the prefix in
            // front of it. Trim removes the leading space that the first case leaves.
            Title = ($@"{(title.Equals("Jet Uploader") ? "" : "Jet Uploader")} {title}").Trim();
            Description = description;
            // The first two links have an empty URL and no command, so Link.VisitUrlCommand gives
            // null for them and they are display-only.
            Links.Add(new Link("USA & Canada 800.555.0199", string.Empty));
            Links.Add(new Link("+44.20.7946.0018", string.Empty));
            Links.Add(new Link("help.selviza.example/s/contactsupport", Url.Support));
            Links.Add(new Link("selviza.example", Url.Selviza));
            Links.Add(new Link("Third Party Notices", new RelayCommand(ThirdPartyNotices.ThirdPartyNoticesViewModel.Show)));
        }

        private Action OkCallback { get; set; }

        public static void Show(string title, string description = "")
        {
            var win = new Window
            {
                Title = "Jet Uploader About",
                Content = new AboutAtlasView(),
                Width = 660,
                Height = 530,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.NoResize
            };

            // Passes win.Close as the OK callback so the view model can close its own window.
            // ShowDialog blocks until the window is closed.
            AboutAtlasViewModel viewModel = new AboutAtlasViewModel(title, description, win.Close);
            win.DataContext = viewModel;
            win.ShowDialog();
        }

        /// <summary>
        /// Instance for the designer, with an OK callback that does nothing.
        /// </summary>
        public static AboutAtlasViewModel Sample => new AboutAtlasViewModel("Atlas Client", "The Atlas Client", () => { });

        public string Title { get; }
        public string TitleToUpper => Title.ToUpper();
        public string Description { get; }
        public Visibility OkButtonVisibility { get; set; }


        /// <summary>
        /// Builds a new command on each get. It calls whatever callback was supplied at
        /// construction.
        /// </summary>
        public RelayCommand OkCommand => new RelayCommand(() =>
        {
            OkCallback.Invoke();
        });

        public RelayCommand ThirdPartyNoticesCommand { get; set; }

        public string Version => AtlasVersion.Current.FullVersionWithConfig;

        /// <summary>
        /// Formats the build date as day, full month name and four-digit year, using the current
        /// culture.
        /// </summary>
        public string Date => $"{AtlasVersion.BUILD_DATE:d MMMM yyyy}";

        /// <summary>
        /// Opens the URL through the shell. If that fails, a warning box is shown instead of
        /// letting the exception escape.
        /// </summary>
        private void BrowseUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Failed to open url: '{0}'.\n{1}", url, ex.Message), "Atlas", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

    }
}
