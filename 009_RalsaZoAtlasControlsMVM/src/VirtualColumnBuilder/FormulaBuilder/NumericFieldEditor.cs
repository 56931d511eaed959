/*
 * Lets the user pick one numeric source column instead of writing a formula. At construction it
 * copies the builder's available fields, keeping only numeric ones, and it reports an error until
 * a column is selected. Mode changes are ignored.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
  public class NumericFieldEditor : ViewModelBase, IVirtualColumnEditor
  {
    OutputFieldNode _SelectedColumn;

    public NumericFieldEditor(string title, VirtualColumnBuilderController builder)
    {
      this.Title = title;
      this.Builder = builder;
      // This is a one-time snapshot, so fields the builder loads later are never offered here; if
      // no fields have been loaded yet, the builder's lazy getter yields an empty collection and
      // this list is empty.
      this.AvailableFields = this.Builder.AvailableFields.Where(f => f.Field.IsNumeric).ToList();
    }

    VirtualColumnBuilderController Builder { get; set; }

    public String Title { get; }

    public List<OutputFieldNodeView> AvailableFields { get; set; }

    public void OnEditorModeChanged(EditorMode oldMode, EditorMode newMode)
    {
    }

    public String GetError()
    {
      // Returning null means valid, because the controller treats any non-whitespace text as a
      // blocking error.
      if (this.SelectedColumn == null)
        return "Must select a column";
      return null;
    }

    public OutputFieldNode SelectedColumn { get => _SelectedColumn; set => Set(() => this.SelectedColumn, ref _SelectedColumn, value); }
  }
}
