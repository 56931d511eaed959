/*
 * Wraps a task pane that is created on first use, and routes popups through the add-in view with
 * that pane attached.
 */
using RalsaZo.Atlas.Controls.MVM.Common;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Panes
{
    public class AtlasTaskPane
    {
        public AtlasTaskPane(Lazy<IAtlasTaskPane> lazyPane, Navigation navigation, IAddInView view)
        {
            LazyPane = lazyPane;
            Navigation = navigation;
            View = view;
        }

        public Lazy<IAtlasTaskPane> LazyPane { get; private set; }

        public Navigation Navigation { get; set; }

        IAddInView View { get; set; }

        public IAtlasTaskPane GetTaskPane()
        {
            return LazyPane.Value;
        }

        /// <summary>
        /// Attaches the pane to the parameter before handing it to the view; if the pane is null,
        /// no popup is shown.
        /// </summary>
        public void ShowPopup(ShowDialogParameter parameter)
        {
            var taskPaneInstance = GetTaskPane();
            if (taskPaneInstance != null)
            {
                parameter.SetTaskPane(taskPaneInstance);
                View.ShowPopup(parameter);
            }
        }

        public bool IsVisible()
        {
            // Checks IsValueCreated first, so asking about visibility never forces the pane to be
            // created; an unbuilt pane counts as not visible.
            return LazyPane.IsValueCreated && (GetTaskPane() != null) && GetTaskPane().Visible;
        }
    }
}
