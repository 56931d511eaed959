/*
 * Edits the metadata of a snippet's first query. The constructor finds or creates the MetaData
 * object on that query and loads it into MetaDataEditor. NextCommand writes the edited values back
 * into the same object and passes the snippet to CompletedCallback. Because the object belongs to
 * the query, the snippet itself holds the edits once NextCommand has run.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using System;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetMetaDataViewModel : ViewModelBase
    {
        public SnippetMetaDataViewModel(IAtlasController atlas, AtlasSnippet snippet, Action<AtlasSnippet> completedCallback)
        {
            this.Atlas = atlas;
            this.Snippet = snippet;
            this.CompletedCallback = completedCallback;

            this.MetaDataEditor = new MetaDataEditorViewModel(this.Atlas, new MetaDataViewModel());
            // Only the first query is used. A null snippet or a snippet with no queries leaves the
            // editor empty and QueryMetaData unset.
            if (this.Snippet != null && this.Snippet.Queries.Any())
            {
                IQuery query = this.Snippet.Queries.First();

                ClientQuery clientQuery = query as ClientQuery;
                UploadQuery uploadQuery = query as UploadQuery;

                // QueryMetaData stays null for any query that is neither a ClientQuery nor an
                // UploadQuery, and then nothing is loaded into the editor.
                this.QueryMetaData = null;

                if(clientQuery != null)
                {
                    if(clientQuery.MetaData != null)
                    {
                        this.QueryMetaData = clientQuery.MetaData;
                    }
                    else
                    {
                        // When the query has no metadata, one new object is attached to the query
                        // and also kept here, so later edits reach the snippet.
                        clientQuery.MetaData = this.QueryMetaData = new MetaData();
                    }
                }
                else if(uploadQuery != null)
                {
                    if (uploadQuery.MetaData != null)
                    {
                        this.QueryMetaData = uploadQuery.MetaData;
                    }
                    else
                    {
                        // Same rule as the client-query branch: a new MetaData object is shared by
                        // the upload query and this view model.
                        uploadQuery.MetaData = this.QueryMetaData = new MetaData();
                    }
                }

                if(this.QueryMetaData != null)
                {
                    this.MetaDataEditor.MetaData.Load(this.QueryMetaData);
                }
            }
        }

        private IAtlasController Atlas { get; set; }
        private AtlasSnippet Snippet { get; set; }
        private Action<AtlasSnippet> CompletedCallback { get; set; }
        private MetaData QueryMetaData { get; set; }

        public MetaDataEditorViewModel MetaDataEditor { get; set; }

        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Returns a container instance with no controller or snippet and a Back command that does
        /// nothing.
        /// </summary>
        public static SnippetMetaDataContainerViewModel Sample
        {
            get
            {
                return new SnippetMetaDataContainerViewModel(null, null, null)
                {
                    BackCommand = new RelayCommand(() =>
                    {

                    })
                };
            }
        }

        /// <summary>
        /// A new command is made on every get. The editor's values go into QueryMetaData first, so
        /// the snippet passed to the callback already holds them. Failures in either step are shown
        /// as an error.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.MetaDataEditor.MetaData.UpdateModel(this.QueryMetaData);
                        this.CompletedCallback(this.Snippet);
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when editing snippet's metadata", e);
                    }
                });
            }
        }
    }
}
