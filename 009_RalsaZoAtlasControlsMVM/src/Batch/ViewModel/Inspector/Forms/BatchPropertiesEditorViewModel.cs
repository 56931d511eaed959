/*
 * Holds a batch's title and metadata for its properties dialog. The metadata editor is built over
 * the same MetaData instance the class exposes.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms
{
    using Atlas.Controls.MVM.Wizards.Common;
    using GalaSoft.MvvmLight;
    using RalsaZo.Atlas.Common.PCL;

    public class BatchPropertiesEditorViewModel : ViewModelBase
    {
        private string _title;

        public BatchPropertiesEditorViewModel(IAtlasController atlas)
        {
            this.MetaData = new MetaDataViewModel();
            // The editor receives this exact MetaData object; assigning a new MetaData later does
            // not rebind MetaDataEditor.
            this.MetaDataEditor = new MetaDataEditorViewModel(atlas, this.MetaData);
        }

        public MetaDataViewModel MetaData { get; set; }
        public MetaDataEditorViewModel MetaDataEditor { get; set; }
        public string Title
        {
            get => this._title;
            // Only Title raises change notification; replacing MetaData or MetaDataEditor does
            // not.
            set => this.Set(() => this.Title, ref this._title, value);
        }

        public static BatchPropertiesEditorViewModel Sample
        {
            get
            {
                return new BatchPropertiesEditorViewModel(null);
            }
        }
    }
}
