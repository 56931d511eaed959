/*
 * Holds the on/off switches for a PDF viewer's toolbar: print, page buttons, page number, zoom,
 * fit mode and selection mode. Each property raises change notification for binding. FromModel and
 * BuildModel copy the same six flags between this object and a PdfContent model, in opposite
 * directions. A new flag has to be added to both methods and to the model, or it will not survive
 * saving.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Messages;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class PdfToolBarOptions : ViewModelNodeBase
    {
        public bool IsPrintEnabled
        {
            get => _isPrintEnabled;
            set => Set(() => IsPrintEnabled, ref _isPrintEnabled, value);
        }

        public bool IsPageButtonsEnabled
        {
            get => _isPageButtonsEnabled;
            set => Set(() => IsPageButtonsEnabled, ref _isPageButtonsEnabled, value);
        }

        public bool IsPageNumberEnabled
        {
            get => _isPageNumberEnabled;
            set => Set(() => IsPageNumberEnabled, ref _isPageNumberEnabled, value);
        }

        public bool IsZoomEnabled
        {
            get => _isZoomEnabled;
            set => Set(() => IsZoomEnabled, ref _isZoomEnabled, value);
        }

        public bool IsFitModeEnabled
        {
            get => _isFitModeEnabled;
            set => Set(() => IsFitModeEnabled, ref _isFitModeEnabled, value);
        }

        public bool IsSelectionModeEnabled
        {
            get => _isSelectionModeEnabled;
            set => Set(() => IsSelectionModeEnabled, ref _isSelectionModeEnabled, value);
        }

        /// <summary>
        /// Every tool starts enabled, so PDF content created without a model shows the full
        /// toolbar.
        /// </summary>
        private bool _isFitModeEnabled = true;
        private bool _isPageButtonsEnabled = true;
        private bool _isPageNumberEnabled = true;
        private bool _isPrintEnabled = true;
        private bool _isSelectionModeEnabled = true;
        private bool _isZoomEnabled = true;

        public void FromModel(PdfContent content)
        {
            // All six flags are overwritten from the model, so stored false values switch the
            // matching tools off.
            IsPageButtonsEnabled = content.IsPageButtonsEnabled;
            IsFitModeEnabled = content.IsFitModeEnabled;
            IsPageNumberEnabled = content.IsPageNumberEnabled;
            IsPrintEnabled = content.IsPrintEnabled;
            IsSelectionModeEnabled = content.IsSelectionModeEnabled;
            IsZoomEnabled = content.IsZoomEnabled;
        }

        public void BuildModel(PdfContent content)
        {
            // The flags are written into a model the caller already created, which lets
            // PdfContentViewModel.ToModel fill the rest of the same object.
            content.IsPageButtonsEnabled = IsPageButtonsEnabled;
            content.IsFitModeEnabled = IsFitModeEnabled;
            content.IsPageNumberEnabled = IsPageNumberEnabled;
            content.IsPrintEnabled = IsPrintEnabled;
            content.IsSelectionModeEnabled = IsSelectionModeEnabled;
            content.IsZoomEnabled = IsZoomEnabled;
        }
    }
}
