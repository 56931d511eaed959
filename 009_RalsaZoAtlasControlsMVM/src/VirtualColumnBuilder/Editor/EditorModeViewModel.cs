/*
 * Defines the fixed set of mode entries that pair each EditorMode with its display label. Because
 * the constructor is private, these static instances are the only ones, so combo boxes can match
 * selections by reference. Lookup maps a mode to its instance for the converter, and
 * VirtualColumnValues supplies the ordered list for the mode picker, with the managed column
 * optional.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor
{
  public class EditorModeViewModel : ViewModelBase
  {
    public static EditorModeViewModel Value { get; } = new EditorModeViewModel(EditorMode.Value, "Value");
    public static EditorModeViewModel Text { get; } = new EditorModeViewModel(EditorMode.Text, "Text");
    public static EditorModeViewModel Link { get; } = new EditorModeViewModel(EditorMode.Link, "Hyperlink");

    public static EditorModeViewModel Balance { get; } = new EditorModeViewModel(EditorMode.Balance, "Running Balance");
    public static EditorModeViewModel Percentage { get; } = new EditorModeViewModel(EditorMode.Percentage, "Percentage");
    public static EditorModeViewModel Rank { get; } = new EditorModeViewModel(EditorMode.Rank, "Rank");

    public static EditorModeViewModel ManagedColumn { get; } = new EditorModeViewModel(EditorMode.ManagedColumn, "Managed Column");

    /// <summary>
    /// This must stay after the instance properties, because static initializers run in text order
    /// and earlier entries would otherwise be null. A mode absent here makes Lookup[mode] throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<EditorMode, EditorModeViewModel> Lookup { get; } = new Dictionary<EditorMode, EditorModeViewModel>()
    {
      [EditorMode.Value] = Value,
      [EditorMode.Text] = Text,
      [EditorMode.Link] = Link,
      [EditorMode.Balance] = Balance,
      [EditorMode.Percentage] = Percentage,
      [EditorMode.Balance] = Balance,
      [EditorMode.Rank] = Rank,
      [EditorMode.ManagedColumn] = ManagedColumn
    };

    public EditorMode Mode { get; private set; }
    public String Label { get; private set; }

    private EditorModeViewModel(EditorMode mode, String label)
    {
      this.Mode = mode;
      this.Label = label;
    }

    public static IList<EditorModeViewModel> VirtualColumnValues(bool includeManagedColumn)
    {
      // A new list is built on each call, so callers can change it without affecting other
      // pickers.
      var list = new List<EditorModeViewModel>() {
        Value,
        Text,
        Link,
        Balance,
        Percentage,
        Rank,
        ManagedColumn };
      if (!includeManagedColumn)
        list.Remove(ManagedColumn);
      return list;
    }      
  }
}
