/*
 * Exposes the toolbar commands and clipboard operations of one FormulaTextEditor. Every action
 * forwards to the actions service with the editor and holds no editing logic of its own.
 * CanExecute predicates tie commands to editor state: Back needs a parent editor, nested
 * expressions need InnerTextFormat syntax, quotes need RawFormula syntax, and inserting a field
 * needs at least one available field. Each command getter builds a new RelayCommand on every read.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;
using System;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor
{
  /// <summary>
  /// APIs at the editor level
  /// </summary>
  public class FormulaTextEditorActions
  {
    public FormulaTextEditorActions(FormulaTextEditor editor, IVirtualColumnBuilderActions service)
    {
      this.Editor = editor;
      this.Service = service;
    }

    IVirtualColumnBuilderActions Service { get;  }
    FormulaTextEditor Editor { get; set; }

    public RelayCommand BackCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          this.Service.NavigateToParentEditor(this.Editor);
        }, () =>
        {
          // A top-level editor has no parent, so Back is disabled there.
          return this.Editor.ParentEditor != null;
        });
      }
    }

    public RelayCommand InsertNestedExpressionCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          this.Service.InsertNestedExpression(this.Editor);
        }, () =>
        {
          // Nested expressions are offered only while the editor uses the InnerTextFormat syntax.
          return this.Editor.Syntax == EditorSyntax.InnerTextFormat;
        });
      }
    }

    public RelayCommand<string> InsertTextCommand
    {
      get
      {
        return new RelayCommand<String>((text) =>
        {
          this.Service.InsertTextIntoSelection(this.Editor, text);
        });
      }
    }

    public RelayCommand InsertSurroundingParenthesisCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          this.Service.InsertSurroundingParenthesis(this.Editor);
        });
      }
    }

    public RelayCommand InsertFunctionCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          Service.InsertFunctionCommand(this.Editor);
        });
      }
    }

    public RelayCommand CheckSyntaxCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          Service.CheckEditorSyntax(this.Editor);          
        });
      }
    }

    public RelayCommand InsertFieldCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          // This always inserts the first available field; while CanExecute is honoured, the list
          // is non-empty, so FirstOrDefault is not null.
          this.Service.InsertFieldInSelection(this.Editor.AvailableFields.FirstOrDefault());
        }, () =>
        {
          return this.Editor.AvailableFields.Any();
        });
      }
    }

    public RelayCommand InsertSingleQuotesCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          Service.SurroundEditorTextWithQuotes(this.Editor);
        }, () =>
        {
          return Editor.Syntax == EditorSyntax.RawFormula;
        });
      }
    }

    /// <summary>
    /// This lets the service make this editor the active target for later field and text
    /// insertions.
    /// </summary>
    public void OnEditorActivated()
    {      
      this.Service.ActivateEditor(this.Editor);
    }

    /// <summary>
    /// The returned CopyData is the form that Paste accepts back, while PasteText handles plain
    /// clipboard text.
    /// </summary>
    public CopyData Copy()
    {
      return this.Service.Copy(this.Editor);
    }

    public void Paste(CopyData data)
    {
      this.Service.Paste(this.Editor, data);
    }

    public void PasteText(String text)
    {
      this.Service.PasteText(this.Editor, text);
    }
  }
}
