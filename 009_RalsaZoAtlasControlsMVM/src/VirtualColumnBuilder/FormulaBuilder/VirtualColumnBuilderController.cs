/*
 * Acts as the central view model of the column dialog. It holds the active editor, the current
 * mode, the loaded fields with their insertable views, the error text and an optional column
 * label. Writes to Mode are not stored directly but are handed to the actions service, while
 * SetEditorMode is what stores a mode and notifies the editor. The OK command asks the editor for
 * an error and closes only when none is returned.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
  public class VirtualColumnBuilderController : ViewModelBase
  {    
    IVirtualColumnEditor _editor;
    EditorMode _mode;
    ObservableCollection<OutputFieldNodeView> _availableFields;
    String _Error;
    string _columnLabel;

    IVirtualColumnBuilderActions Service { get; }
    public IVirtualColumnEditor Editor { get => _editor; set => Set(() => this.Editor, ref _editor, value); }

    ObservableCollection<OutputFieldNode> _fields = new ObservableCollection<VirtualColumnBuilder.FormulaBuilder.OutputFieldNode>();

    public VirtualColumnBuilderController(string title, IFactory factory, IVirtualColumnBuilderActions service, IList<EditorModeViewModel> modes, ShowErrorMessageDelegate showErrorMessage)
    {
      this.Title = title;
      this.Factory = factory;
      this.Service = service;   
      this.Modes = modes;
      this.ShowErrorMessage = showErrorMessage;

      // The editor must exist before SetEditorMode runs, because that method calls
      // Editor.OnEditorModeChanged; the first call passes default(EditorMode) as the old mode.
      this.Editor = factory.CreateTextFormulaEditor(this);
      SetEditorMode(EditorMode.Text);
    }

    public String Title { get; set; }

    IFactory Factory { get;}

    /// <summary>
    /// A binding that writes Mode changes nothing by itself; the stored value moves only if the
    /// service calls SetEditorMode.
    /// </summary>
    public EditorMode Mode { get => _mode; set => this.Service.ChangeBuilderMode(this, value); }

    public void SetEditorMode(EditorMode value)
    {
      // The previous mode is captured before Set overwrites it. Set raises PropertyChanged only on
      // an actual change, but the editor is notified every time, even when old and new are equal.
      var original = _mode;
      Set(() => this.Mode, ref _mode, value);
      this.Editor.OnEditorModeChanged(original, value);
    }

    [ExcludeFromCodeCoverage]
    public static VirtualColumnBuilderController Sample
    {
      get
      {
        // Builds a design-time instance through the factory and fills it with sample fields and a
        // fixed sample formula.
        var factory = VirtualColumnBuilder.Factory.CreateVirtualColumnFactory(null, ApplicationState.CreateSample(), true,  delegate { });
        var builder = factory.GetVirtualColumnBuilder();
        InitializeSample(builder, factory.Service(), factory.ApplicationState());
        return builder;
      }
    }

    [ExcludeFromCodeCoverage]
    public static void InitializeSample(VirtualColumnBuilderController builder, IVirtualColumnBuilderActions service, ApplicationState state)
    {
      service.LoadFields(builder, OutputFieldNode.GetSamples(state));
      service.LoadAtlasFormula(builder, "'[C0]+%() %[C0]{dd/mm/yy}+[C1]-%[C2] %([C4]+[C1]) [C1]'");
    }

    public ObservableCollection<OutputFieldNode> Fields
    {
      // This getter never returns null, even after Fields is set to null.
      get => _fields = _fields ?? new ObservableCollection<VirtualColumnBuilder.FormulaBuilder.OutputFieldNode>();
      set => Set(() => this.Fields, ref _fields, value);
    }

    public ObservableCollection<OutputFieldNodeView> AvailableFields
    {
      get => _availableFields = _availableFields ?? new ObservableCollection<VirtualColumnBuilder.FormulaBuilder.OutputFieldNodeView>();
      set => Set(() => this.AvailableFields, ref _availableFields, value);
    }

    /// <summary>
    /// Both collections are replaced, with one view built per field through the factory, so
    /// afterwards AvailableFields matches Fields in order; editors that copied the old list keep
    /// it.
    /// </summary>
    public void LoadFields(IEnumerable<OutputFieldNode> fields)
    {
      this.Fields = new ObservableCollection<VirtualColumnBuilder.FormulaBuilder.OutputFieldNode>(fields);
      this.AvailableFields = new ObservableCollection<VirtualColumnBuilder.FormulaBuilder.OutputFieldNodeView>(Fields.Select(f => this.Factory.CreateOutputFieldNodeView(this, f)));
    }

    public RelayCommand OKCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          try
          {
            // Error is overwritten on every attempt, so a null or whitespace result clears an
            // earlier message.
            var editorError = Editor.GetError();
            this.Error = editorError;            
            if (!HasError)
            {
              // DialogResult is set before the callback runs, so if the callback throws it stays
              // true while the exception goes to ShowErrorMessage.
              this.DialogResult = true;
              this.OKCallback?.Invoke();
            }            
          }
          catch (Exception ex)
          {
            this.ShowErrorMessage("Cannot build column", ex);
          }
        });
      }
    }

    public Visibility ErrorVisibility
    {
      get
      {
        if (!this.HasError)
          return Visibility.Collapsed;
        return Visibility.Visible;
      }
    }

    private bool HasError
    {
      get
      {
        return !String.IsNullOrWhiteSpace(this.Error);
      }
    }

    /// <summary>
    /// HasError and ErrorVisibility are computed from Error, so they are raised here for bindings
    /// to refresh.
    /// </summary>
    public String Error { get => _Error; set { Set(() => this.Error, ref _Error, value);  RaisePropertyChanged(() => this.HasError); RaisePropertyChanged(() => this.ErrorVisibility); } }

    public Action OKCallback { get; set; }
    public bool DialogResult { get; set; }
    public IList<EditorModeViewModel> Modes { get; set; }

    ShowErrorMessageDelegate ShowErrorMessage { get;  }

    public Visibility ColumnLabelVisibility
    {
      get
      {
        if (!this.IsShowColumnLabelEditor)
          return Visibility.Collapsed;
        return Visibility.Visible;
      }
    }

    /// <summary>
    /// This is a plain auto-property that raises no notification, so ColumnLabelVisibility reflects
    /// it only when read after it is set.
    /// </summary>
    public bool IsShowColumnLabelEditor { get; set; }

    public string ColumnLabel { get => _columnLabel; set => Set(()=>this.ColumnLabel, ref _columnLabel, value); }
  }
}
