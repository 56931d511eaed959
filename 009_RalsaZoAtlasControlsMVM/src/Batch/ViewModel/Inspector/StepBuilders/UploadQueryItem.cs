/*
 * Wraps one upload query as a selectable row in the upload step builder and reports back through
 * IUploadQueryItemCallback. The preview command asks the callback to show this query. Turning
 * IsSelected on tells the callback which row is now chosen.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders
{
    public class UploadQueryItem : ViewModelBase
    {
        private bool _isSelected;

        public UploadQueryItem(UploadQuery uploadQuery, IUploadQueryItemCallback callback)
        {
            UploadQuery = uploadQuery;
            Callback = callback;
        }

        private IUploadQueryItemCallback Callback { get; set; }

        public UploadQuery UploadQuery { get; private set; }

        public RelayCommand PreviewQueryCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnPreviewQuery(this);

                });
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (Set(() => IsSelected, ref _isSelected, value))
                {
                    // Only a change to true calls back, so the builder clearing the old row's flag
                    // does not loop back into OnSelected.
                    if (value == true)
                    {
                        Callback.OnSelected(this);
                    }
                }
            }
        }
    }
}
