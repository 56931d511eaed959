/*
 * Builds the third-party notices list from an XML resource and shows it in a modal window. The
 * constructor first reads license entries into a table keyed by id, then creates one Product for
 * each product element, resolving its license through that table. The first product starts
 * selected. Show creates the view model, binds it to the view, and creates OkCommand so that it
 * closes that window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.CommonClient.Properties;

namespace RalsaZo.Atlas.CommonClient.Common.About.ThirdPartyNotices
{
    public class ThirdPartyNoticesViewModel : ViewModelBase
    {
        public class Product
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public Link License { get; set; }
            public Link LicenseDocument { get; set; }
            public Link WebSite { get; set; }
        }

        /// <summary>
        /// Unlike the About Link, this one has no command fallback. Each get returns a new command
        /// that starts Url, even when Url is empty.
        /// </summary>
        public class Link
        {
            public Link(string title, string url)
            {
                Title = title;
                Url = url;
            }
            public string Title { get; }
            public string Url { get; }
            public RelayCommand VisitUrlCommand
            {
                get
                {
                    return new RelayCommand(() => { Process.Start(Url); });
                }
            }
        }

        private Dictionary<string, Link> Licenses { get; }
        public List<Product> Products { get; }

        public ThirdPartyNoticesViewModel()
        {
            // The XML must have Licenses/License elements with id, name and url attributes, and
            // Products/Product elements with name, description, license, licenseUrl and website
            // attributes. A missing attribute throws NullReferenceException on .Value. A duplicate
            // license id makes ToDictionary throw, and an unknown license reference throws
            // KeyNotFoundException.
            var document = System.Xml.Linq.XDocument.Parse(Resources.ThirdPartyNotices);

            Licenses = document.Root.Element("Licenses").Elements("License")
                            .ToDictionary(c => c.Attribute("id").Value, c => new Link(c.Attribute("name").Value, c.Attribute("url").Value));

            Products = new List<Product>();
            foreach (var product in document.Root.Element("Products").Elements("Product"))
            {
                Products.Add(new Product {
                    Name=product.Attribute("name").Value,
                    Description = product.Attribute("description").Value,
                    License = string.IsNullOrEmpty(Licenses[product.Attribute("license").Value].Url) ? new Link(Licenses[product.Attribute("license").Value].Title, product.Attribute("licenseUrl").Value) : Licenses[product.Attribute("license").Value],
                    LicenseDocument = new Link(product.Attribute("licenseUrl").Value, product.Attribute("licenseUrl").Value),
                    WebSite = new Link(product.Attribute("website").Value, product.Attribute("website").Value)
                });
            }

            // Throws ArgumentOutOfRangeException if the resource lists no products.
            SelectedProduct = Products[0];
        }

        public static void Show()
        {
            var model = new ThirdPartyNoticesViewModel();

            var win = new Window
            {
                Title = "Atlas - Third Party Notices",
                Content = new ThirdPartyNoticesView()
                {
                    DataContext = model
                },
                Width = 400,
                Height = 500,
                SizeToContent = SizeToContent.Height,
                MinWidth = 400,
                MinHeight = 400,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            // OkCommand is set only here, after the window exists, so it stays null on instances
            // that Show did not create.
            model.OkCommand = new RelayCommand(win.Close);
            win.ShowDialog();
        }

        private object _selectedProduct = null;
        /// <summary>
        /// Typed as object so it can bind to a selector's selected item. Change notification is
        /// raised only when the reference changes.
        /// </summary>
        public object SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                if (_selectedProduct != value)
                {
                    _selectedProduct = value;
                    this.RaisePropertyChanged("SelectedProduct");
                }
            }
        }

        public RelayCommand OkCommand { get; set; }

        private BindingGroup _UpdateBindingGroup = null;
        public BindingGroup UpdateBindingGroup
        {
            get
            {
                return _UpdateBindingGroup;
            }
            set
            {
                if (_UpdateBindingGroup != value)
                {
                    _UpdateBindingGroup = value;
                    this.RaisePropertyChanged("UpdateBindingGroup");
                }
            }
        }

        /// <summary>
        /// Each get parses the resource again and returns a new instance.
        /// </summary>
        public static ThirdPartyNoticesViewModel Sample => new ThirdPartyNoticesViewModel();

    }
}
