/*
 * Wraps a MasterQueryVM for the link builder view. It passes through the query's id, platform icon
 * and service name, and holds the links that belong to that query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector
{
  public class MasterQueryVmLinkBuilderViewModel : GalaSoft.MvvmLight.ViewModelBase
  {
    private MasterQueryVM MasterQueryVM { get; }
    public Guid Id => MasterQueryVM.Id;
    public DataPlatformTypeIcon DataPlatformIcon => MasterQueryVM.DataPlatformIcon;
    public string ServiceName => MasterQueryVM.ServiceName;

    public ObservableCollection<LinkBuilderViewModel> Links { get; } = new ObservableCollection<LinkBuilderViewModel>();

    public MasterQueryVmLinkBuilderViewModel(MasterQueryVM masterQueryVm)
    {
      MasterQueryVM = masterQueryVm;
    }

    /// <summary>
    /// Returns a new list copy on each read, so changes to it do not reach Links.
    /// </summary>
    public List<LinkBuilderViewModel> LinkBuilders => Links.ToList();
  }
}
