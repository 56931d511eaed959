/*
 * Carries what is needed to open a dialog, with fluent setters that return the same instance so a
 * factory call can be chained with SetTitle, SetSize, OnClose and similar calls. Window is the
 * open dialog: IsOpen tracks whether it is set, and Hide, Unhide and Close act only while it is.
 * Defaults are the application title, docking beside the task pane and closing on Escape.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class ShowDialogParameter
    {
        /// <summary>
        /// Standard sizes; the factories below use only the widths, so no height is applied unless
        /// a caller sets one.
        /// </summary>
        public const int Height400 = 400;
        public const int Height500 = 500;
        public const int Height600 = 600;
        public const int Width300 = 300;
        public const int Width390 = 390;
        public const int Width450 = 450;
        public IWindow Window { get; set; }
        public string Title { get; set; }
        public object ViewModel { get; set; }
        public IAtlasTaskPane TaskPane { get; set; }
        /// <summary>
        /// The sizes are nullable, and null means no value was given.
        /// </summary>
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? MinWidth { get; set; }
        public int? MinHeight { get; set; }
        public int? MaxWidth { get; set; }
        public int? MaxHeight { get; set; }
        public bool IsDockBesidePane { get; set; }
        public Func<Task> LoadedActionAsync { get; set; }

        public ShowDialogParameter(object viewModel)
        {
            Title = AppTitle.Title();
            ViewModel = viewModel;
            IsDockBesidePane = true;
            IsCloseOnEscape = true;
        }

        /// <summary>
        /// Pane modals dock beside the task pane at width 300, and the wide variant uses 390;
        /// CreateWindow uses 450 and turns docking off.
        /// </summary>
        public static ShowDialogParameter CreatePaneModal(object viewModel)
        {
           return new ShowDialogParameter(viewModel).SetWidth(Width300);
        }

        public static ShowDialogParameter CreateWidePaneModal(object viewModel)
        {
            return new ShowDialogParameter(viewModel).SetWidth(Width390);
        }

        public static ShowDialogParameter CreateWindow(object viewModel)
        {
            return new ShowDialogParameter(viewModel).SetWidth(Width450).DockBesidePane(false);
        }

        public ShowDialogParameter SetTaskPane(IAtlasTaskPane pane)
        {
            this.TaskPane = pane;
            return this;
        }

        public ShowDialogParameter SetTitle(String title)
        {
            this.Title = title;
            return this;
        }

        /// <summary>
        /// Either argument may be null, which clears that dimension instead of keeping an earlier
        /// value.
        /// </summary>
        public ShowDialogParameter SetSize(int? width, int? height)
        {
            this.SetWidth(width);
            this.SetHeight(height);
            return this;
        }

        public ShowDialogParameter SetHeight(int? height)
        {
            this.Height = height;
            return this;
        }

        public ShowDialogParameter SetWidth(int? width)
        {
            this.Width = width;
            return this;
        }

        public ShowDialogParameter SetMinSize(int? width, int? height)
        {
            this.MinWidth = width;
            this.MinHeight = height;
            return this;
        }

        public ShowDialogParameter SetMaxSize(int? width, int? height)
        {
            this.MaxWidth = width;
            this.MaxHeight = height;
            return this;
        }

        public ShowDialogParameter SetViewModel(object viewModel)
        {
            this.ViewModel = viewModel;
            return this;
        }

        public ShowDialogParameter DockBesidePane(bool isDockBesidePane)
        {
            this.IsDockBesidePane = isDockBesidePane;
            return this;
        }

        public ShowDialogParameter OnClose(Action closeAction)
        {
            this.CloseAction = closeAction;
            return this;
        }

        public ShowDialogParameter CloseOnEscape(bool isCloseOnEscape)
        {
            this.IsCloseOnEscape = isCloseOnEscape;
            return this;
        }

        /// <summary>
        /// The handler receives this parameter so it can close or hide the dialog itself.
        /// </summary>
        public ShowDialogParameter OnKey(Action<ShowDialogParameter, KeyEventArgs> onKeyAction)
        {
            this.KeyAction = onKeyAction;
            return this;
        }

        /// <summary>
        /// Window is cleared first, so inside the callback IsOpen is already false and calling
        /// Close does nothing.
        /// </summary>
        public void RaiseClosed()
        {
            Window = null;
            if (this.CloseAction != null)
            {
                this.CloseAction();
            }
        }

        public Action CloseAction { get; set; }
        public Action<ShowDialogParameter, KeyEventArgs> KeyAction { get; set; }

        public void Hide()
        {
            if (Window != null)
            {
                Window.Hide();
            }
        }

        public void Unhide()
        {
            if (this.Window != null)
            {
                this.Window.Unhide();
            }
        }

        public void Close()
        {
            if (this.Window != null)
            {
                this.Window.Close();
            }
        }

        public bool IsCloseOnEscape { get; set; }

        public bool IsOpen => this.Window != null;

        public Func<bool> ClosingAction { get; set; }

        public ShowDialogParameter OnClosing(Func<bool> onClosingAction)
        {
            this.ClosingAction = onClosingAction;
            return this;
        }
    }
}
