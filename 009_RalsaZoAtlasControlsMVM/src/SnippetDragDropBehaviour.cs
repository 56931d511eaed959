/*
 * Drops a saved snippet into the host application. Starting a drag records the snippet, and the
 * import runs once both the snippet and the application's drop target are known. The drop info and
 * the drag end can arrive in either order, so both trigger the attempt. The imported client query
 * is then run in insert mode and shown in the inspector. The Snippet and AppDrop pair is the
 * shared state, cleared after a handled drop or a cancel.
 */
using GalaSoft.MvvmLight.Messaging;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class SnippetDragDropBehaviour
    {
        public const string SnippetDropText = "AtlasSnippet";

        private AtlasController Atlas { get; set; }
        private IDropInfo AppDrop { get; set; }

        private AtlasSnippet Snippet { get; set; }

        public SnippetDragDropBehaviour(AtlasController atlas)
        {
            this.Atlas = atlas;
        }

        /// <summary>
        /// Stores the drop target and tries the drop. If the snippet is not known yet, the attempt
        /// does nothing and OnDragEnd completes it later.
        /// </summary>
        public void OnAppDrop(IDropInfo info)
        {
            AppDrop = info;
            DoDragDrop();
        }

        /// <summary>
        /// Clears drop info left from an earlier drag, so it cannot pair with the new snippet.
        /// </summary>
        public void OnDragBegin(AtlasSnippet snippet)
        {
            Reset();
            Snippet = snippet;
        }

        private void Reset()
        {
            Snippet = null;
            AppDrop = null;
        }

        public void OnDragEnd()
        {
            DoDragDrop();
        }

        public void OnDragCancelled()
        {
            Reset();
        }

        /// <summary>
        /// State is reset only when a drop runner is found. If GetDropRunner returns null, the pair
        /// is kept and a later call retries. Any exception thrown during this call is shown as an
        /// error message and leaves the pair in place.
        /// </summary>
        private void DoDragDrop()
        {
            try
            {
                if (AppDrop != null && Snippet != null)
                {
                    var dropRunner = Atlas.AtlasAddIn.GetDropRunner(AppDrop);
                    if (dropRunner != null)
                    {
                        Atlas.CreateImportBehaviour(queries => ImportSnippets(dropRunner, queries)).Import(Atlas, Snippet);

                        Reset();
                    }
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to drop snippet", ex);
            }
        }

        /// <summary>
        /// Uploads and batch tasks from all imported queries are registered first, and only the
        /// first ClientQuery is run. QueryInSelection is assigned even when no client query was
        /// found, which sets it to null.
        /// </summary>
        private void ImportSnippets(AddInRunQueryBase queryRunner, IList<IQuery> queries)
        {
            Atlas.ImportUploadsAndBatchTasks(queries);

            var cq = queries.OfType<ClientQuery>().FirstOrDefault();

            Atlas.State.QueryInSelection = cq;

            if (cq != null)
            {
                var parameters = new RunQueryParameter(cq, CacheRunMode.Insert).SetInsert();
                var runStatus = Atlas.RunQuery(queryRunner, parameters);
                var showInspector = true;
                var actionBuffer = new StringBuilder();
                // A completed run opens the inspector without asking. Otherwise the message tells
                // an error apart from a cancellation, and the inspector opens only if the user
                // answers Yes.
                if (!runStatus.IsCompleted)
                {
                    MessageBoxImage image;
                    if (runStatus.HasErrors)
                    {
                        actionBuffer.AppendLine("Failed to insert snippet.");
                        actionBuffer.AppendLine(runStatus.GetError());
                        image = MessageBoxImage.Error;
                    }
                    else
                    {
                        actionBuffer.AppendLine("Insert operation cancelled.");
                        image = MessageBoxImage.Question;
                    }

                    actionBuffer.AppendLine("Inspect the snippet?");

                    showInspector = Atlas.View.ShowMessage(actionBuffer.ToString(), "Snippet", MessageBoxButton.YesNo, image) == MessageBoxResult.Yes;
                }

                if (showInspector)
                {
                    // Loads the query afresh and clears the navigation, opens the Data tab, and first
                    // selects the content control whose title matches the query.
                    var showOptions = new ShowInspectorOption(true, true)
                    {
                        ActiveTab = InspectorTab.Data,
                        IsSnippet = false
                    };
                    ((IControlNavigation)Atlas.Core).SelectControl(cq.ContentControlTitle);
                    Atlas.ActiveNavigation.ShowInspector(cq, showOptions);
                }
            }
        }
    }
}
