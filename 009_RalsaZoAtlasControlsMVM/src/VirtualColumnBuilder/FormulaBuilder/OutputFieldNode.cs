/*
 * Describes a source field that a formula can reference, with its name, label, numeric flag and
 * application state. OutputFieldNodeView wraps a field for one builder and exposes a command that
 * asks the actions service to insert that view at the current selection. GetSamples builds fixed
 * fields for design-time previews.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{  
  public class OutputFieldNode : ViewModelBase
  {
    public string Name { get; }
    public string Label { get; }
    public bool IsNumeric { get; }
    public ApplicationState State { get; set; }

    public OutputFieldNode(string name, string label, bool isNumeric, ApplicationState state)
    {
      // Outside the designer a null state is rejected at construction; in design mode a null state
      // is stored as is.
      if (!ViewModelBase.IsInDesignModeStatic && state == null)
        throw new NullReferenceException("Application state cannot be null!");
      this.Name = name;
      this.Label = label;
      this.IsNumeric = isNumeric;  
      this.State = state;        
    }

    /// <summary>
    /// Every sample is created non-numeric, so a NumericFieldEditor built over these samples has an
    /// empty field list.
    /// </summary>
    public static IList<OutputFieldNode> GetSamples(ApplicationState state)
    {
      return new[]
      {
        CreateSample("AccountNum", "Customer account", false, state),
        CreateSample("CustGroup", "Customer group", false, state),
        CreateSample("CurrencyCode", "Currency", false, state),
        CreateSample("TransDate", "Transaction date", false, state),
        CreateSample("TransType", "Transaction type", false, state),
        CreateSample("Name", "Name", false, state),
        CreateSample("Address", "Address", false, state),
        CreateSample("City", "City", false, state),
      };
    }

    public static OutputFieldNode CreateSample(string name, string label, bool numeric, ApplicationState state)
    {
      return new OutputFieldNode(name, label, numeric,  state);
    }       
  }

  public class OutputFieldNodeView: ViewModelBase
  {
    public OutputFieldNodeView(VirtualColumnBuilderController builder, OutputFieldNode field, IVirtualColumnBuilderActions service)
    {
      this.Builder = builder;
      this.Field = field;
      this.Service = service;
    }

    public VirtualColumnBuilderController Builder { get; }
    public OutputFieldNode Field { get; }

    public RelayCommand AddCommand
    {
      get
      {
        // Each read of the property builds a new command, and the service always receives this
        // view rather than the bare field, so it can reach the builder too.
        return new RelayCommand(() => {
          this.Service.InsertFieldInSelection(this);
        });
      }
    }

    IVirtualColumnBuilderActions Service { get;  }
  }
}
