/*
 * Drives the merge step of the wizard, where two data sources are combined. The view model holds
 * the server query and the link builder, and it gives the same link builder to a
 * MergeHelpViewModel so the help panel and the merge settings stay consistent. JoinModeItem pairs
 * each join mode with a title and description. JoinModeItemConverter lets a binding convert
 * between the enum and those items in both directions.
 */
using System;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.MergeFields
{

    public class MergeFieldsViewModel : ViewModelBase
    {

        public MergeFieldsViewModel(ServerQueryVM serverQueryVm, LinkBuilderViewModel linkBuilder)
        {
            ServerQueryVm = serverQueryVm;
            LinkBuilder = linkBuilder;
            // Help shares this exact LinkBuilder instance. A later change to the LinkBuilder
            // property here does not update Help.
            Help = new MergeHelpViewModel(LinkBuilder);
        }

        public ServerQueryVM ServerQueryVm { get; set; }

        public LinkBuilderViewModel LinkBuilder { get; set; }

        public MergeHelpViewModel Help { get; set; }

        public static MergeFieldsViewModel Sample
        {
            get
            {
                try
                {
                    // The server query is null here, so this instance only suits cases that never
                    // touch ServerQueryVm.
                    var result = new MergeFieldsViewModel(null, LinkBuilderViewModel.Samples["true|true"]);
                    return result;
                }
                catch (Exception ex)
                {
                    // Wraps the full exception text, including its stack trace, into the message
                    // of a new exception.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public RelayCommand NextCommand { get; set; }

 

    }

    public class JoinModeItem
    {
        public DataSourceJoinMode Join{ get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Inner and Outer are single shared instances. GetItem and Values return these same
        /// objects, so a selector bound to Values matches the converted value by reference.
        /// </summary>
        public static readonly JoinModeItem Inner = new JoinModeItem
        {
            Join = DataSourceJoinMode.InnerJoin,
            Title = "Inner join",
            Description = "Display items where the value appears in both sources."
        };

        public static readonly JoinModeItem Outer = new JoinModeItem
        {
            Join = DataSourceJoinMode.OuterJoin,
            Title = "Outer join",
            Description = "Display all items from the first source, and any matching values from the second."
        };

        /// <summary>
        /// Creates a new list on every read, but the list always holds the same two static items.
        /// </summary>
        public static List<JoinModeItem> Values => new List<JoinModeItem>
        {
            Inner,
            Outer
        };

        /// <summary>
        /// Any enum value other than Inner or Outer throws NotSupportedException, so a new join
        /// mode needs a matching item here.
        /// </summary>
        public static JoinModeItem GetItem(DataSourceJoinMode join)
        {
            if (join == DataSourceJoinMode.InnerJoin)
                return Inner;
            if (join == DataSourceJoinMode.OuterJoin)
                return Outer;
            throw new NotSupportedException("Unsupported join mode: " + join);
        }
    }

    public class JoinModeItemConverter : MarkupExtension, IValueConverter
    {
        private static JoinModeItemConverter _instance;

        /// <summary>
        /// Returns one cached converter for every XAML use. The cache is not locked, so two threads
        /// racing could briefly create two instances.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new JoinModeItemConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any other type returns Binding.DoNothing, which leaves the binding target
            // unchanged instead of raising an error.
            if (value is DataSourceJoinMode)
                return JoinModeItem.GetItem((DataSourceJoinMode) value);

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a JoinModeItem, including null, leaves the source unchanged.
            if (value is JoinModeItem)
                return ((JoinModeItem)value).Join;

            return Binding.DoNothing;
        }
    }


}
