/*
 * Holds a PDF document's bytes together with its viewer state and per-document toolbar options.
 * FromModel reads enum settings from their names with defaults and a missing scroll offset as the
 * origin, then lets ToolBarOptions copy its flags. ToModel does the reverse. Zoom, ScaleMode and
 * SelectionMode are set through a reentrancy guard. IsLoadAsync asks ancestor nodes whether
 * content should load asynchronously.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Messages;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class PdfContentViewModel : ContentViewModelBase
    {
        private byte[] _data;
        private bool _isSettingSettings;
        private ScaleMode _scaleMode;
        private Point _scrollOffset;
        /// <summary>
        /// Defaults are Pan selection and zoom 1.0, so ToString on new content gives a ScaleMode
        /// name followed by "1 Pan".
        /// </summary>
        private SelectionMode _selectionMode = SelectionMode.Pan;
        private string _sourceFileName;
        private double _zoom = 1.0d;
        private PdfToolBarOptions _toolBarOptions;

        public PdfContentViewModel(byte[] data)
        {
            // Toolbar options are created before any data, so FromModel can rely on ToolBarOptions
            // being present.
            ToolBarOptions = new PdfToolBarOptions();
            Data = data;
        }

        public byte[] Data
        {
            get { return _data; }
            set
            {
                Set(() => Data, ref _data, value);
            }
        }

        public string SourceFileName
        {
            get => _sourceFileName;
            set => Set(() => SourceFileName, ref _sourceFileName, value);
        }



        public Point ScrollOffset
        {
            get => _scrollOffset;
            set => Set(() => ScrollOffset, ref _scrollOffset, value);
        }

        public SelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                // While one of the guarded setters is running, a nested assignment to Zoom,
                // ScaleMode or SelectionMode is ignored. Such an assignment can come from a
                // PropertyChanged handler reacting to the first change.
                SingleInvoke(() =>
                {
                    Set(() => SelectionMode, ref _selectionMode, value);
                });
            }
        }

        public ScaleMode ScaleMode
        {
            get { return _scaleMode; }
            set
            {
                SingleInvoke(() =>
                {
                    Set(() => ScaleMode, ref _scaleMode, value);
                });
            }
        }

        public double Zoom
        {
            get => _zoom;
            set => SingleInvoke(() =>
            {
                Set(() => Zoom, ref _zoom, value);
            });
        }

        public PdfToolBarOptions ToolBarOptions
        {
            get => _toolBarOptions;
            set => Set(() => ToolBarOptions, ref _toolBarOptions, value);
        }

        private void SingleInvoke(Action action)
        {
            // This flag is shared by all three guarded properties, so only one of them is applied
            // at a time.
            if (_isSettingSettings)
            {
                return;
            }

            _isSettingSettings = true;

            action();

            _isSettingSettings = false;
        }

        public override string ToString()
        {
            return $"{ScaleMode} {Zoom} {SelectionMode}";
        }

        public static PdfContentViewModel FromModel(PdfContent content)
        {
            var data = content.DocumentData;
            var mode = TryParse(content.ScaleMode, ScaleMode.FitToPage);
            var selectionMode = TryParse(content.SelectionMode, SelectionMode.Pan);
            // A missing stored offset becomes (0,0). A missing or unknown scale mode becomes
            // FitToPage, and a missing or unknown selection mode becomes Pan.
            var offset = content.ScrollOffset ?? new AtlasPoint();


            // The initializer runs outside any guarded setter, so Zoom, ScaleMode and
            // SelectionMode are all applied.
            var pdfContent = new PdfContentViewModel(data)
            {
                SourceFileName = content.SourceFileName,
                Zoom = content.Zoom,
                ScaleMode = mode,
                SelectionMode = selectionMode,
                ScrollOffset = new Point(offset.X, offset.Y)
            };

            pdfContent.ToolBarOptions.FromModel(content);

            return pdfContent;
        }


        public PdfContent ToModel()
        {
            // The bytes are stored as they are, with no copy. The toolbar flags are added
            // afterwards by BuildModel.
            var pdfContent = new PdfContent
            {
                DocumentData = Data != null ? Data : null,
                SourceFileName = SourceFileName,
                ScaleMode = ScaleMode.ToString(),
                SelectionMode = SelectionMode.ToString(),
                ScrollOffset = new AtlasPoint { X = ScrollOffset.X, Y = ScrollOffset.Y },
                Zoom = Zoom
            };
            ToolBarOptions.BuildModel(pdfContent);
            return pdfContent;
        }


        public void Load(string fullName, byte[] readAllBytes)
        {
            SourceFileName = fullName;
            Data = readAllBytes;
        }

        public bool IsLoadAsync()
        {
            // When no ancestor marks the message handled, the answer defaults to true, meaning
            // asynchronous loading.
            var message = new GetIsLoadContentAsyncMessage();
            Handle(message);
            if (!message.Handled)
            {
                return true;
            }
            return message.Result;
        }

        private static TValue TryParse<TValue>(string value, TValue defaultValue) where TValue : struct
        {
            // Parsing is by enum name. A null or unknown value returns the given default.
            if (!System.Enum.TryParse<TValue>(value, out var result))
            {
                result = defaultValue;
            }
            return result;
        }
    }
}
