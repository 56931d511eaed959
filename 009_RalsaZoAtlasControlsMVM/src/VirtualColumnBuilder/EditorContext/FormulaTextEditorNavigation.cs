/*
 * Owns the root formula editor, created through the factory in ValueFormula syntax, and tracks
 * which editor is active, starting with the root; it also exposes the host it was given.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.EditorContext
{
    using GalaSoft.MvvmLight;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

    public class FormulaTextEditorNavigation : ViewModelBase
    {
        #region Private Fields
        private FormulaTextEditor _activeEditor;
        #endregion
        public FormulaTextEditorNavigation(IFormulaTextEditorNavigationHost host, IFactory factory)
        {
            this.Host = host;
            this.Editor = factory.CreateEditor(this, null, EditorSyntax.ValueFormula);
            this.ActiveEditor = this.Editor;
        }
        public FormulaTextEditor Editor { get; }
        /// <summary>
        /// Raises a change notification only when a different editor is assigned.
        /// </summary>
        public FormulaTextEditor ActiveEditor
        {
            get => this._activeEditor;
            set => this.Set(() => this.ActiveEditor, ref this._activeEditor, value);
        }
        public IFormulaTextEditorNavigationHost Host { get; }
    }
}
