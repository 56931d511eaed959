/*
 * Presents one place that a client query comes from as a list item, with a title and a highlight
 * action. The public constructor copies the source's title once, so a later change on the source
 * is not reflected here. HighlightCommand passes this item to the callback supplied at
 * construction and is disabled when no callback was given. The nested SampleBuilder creates an
 * item through the private constructor with no controller, source or callback and fills in only
 * the title. It then hands the item to an apply function that returns whatever type the caller
 * needs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Helpers;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.DocumentProperties.CacheHub.ConvertToCache.Models;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.CacheHub.ConvertToCache.ViewModels
{
    public class ClientQuerySourceViewModel
    {
        #region Public Constructors

        public ClientQuerySourceViewModel(IAtlasController atlas,
            ClientQuerySourceBase querySource,
            Action<ClientQuerySourceViewModel> highlightCallback)
        {
            Atlas = atlas;
            QuerySource = querySource;
            HighlightCallback = highlightCallback;
            Title = QuerySource.Title;
        }

        #endregion Public Constructors

        /// <summary>
        /// Called only by SampleBuilder; Atlas, QuerySource and HighlightCallback stay null, and
        /// Title stays null until SetTitle is used.
        /// </summary>
        private ClientQuerySourceViewModel()
        {
        }

        #region Private Properties

        private IAtlasController Atlas { get; }

        #endregion Private Properties

        #region Public Properties

        public ClientQuerySourceBase QuerySource { get; }
        private Action<ClientQuerySourceViewModel> HighlightCallback { get; }

        public string Title { get; private set; }

        /// <summary>
        /// A new command is built on every read. Its can-execute test checks the callback, so an
        /// item made by SampleBuilder always shows a disabled highlight.
        /// </summary>
        public RelayCommand HighlightCommand =>
            new RelayCommand(() => HighlightCallback?.Invoke(this), () => HighlightCallback != null);

        #endregion Public Properties

        #region SampleBuilder

        /// <summary>
        ///     Build the view-model with a specified create-method to apply it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public class SampleBuilder<T>
        {
            #region Public Constructors

            public SampleBuilder()
            {
                vm = new ClientQuerySourceViewModel();
            }

            /// <summary>
            /// Apply invokes this callback; with the parameterless constructor it stays null.
            /// </summary>
            public SampleBuilder(Func<ClientQuerySourceViewModel, T> applyCallback)
                : this()
            {
                ApplyCallback = applyCallback;
            }

            #endregion Public Constructors

            #region Public Properties

            /// <summary>
            ///     Apply the initialized state.
            /// </summary>
            public T Apply => ApplyCallback.Invoke(ViewModel);

            /// <summary>
            ///     This callback is invoked when Apply is called.
            /// </summary>
            public Func<ClientQuerySourceViewModel, T> ApplyCallback { get; }

            /// <summary>
            /// Each read returns an indexer object. Writing builder.SetTitle["Orders"] stores
            /// "Orders" as the title and yields the same builder, so calls chain, e.g. new
            /// SampleBuilder&lt;X&gt;(f).SetTitle["A"].Apply runs f on an item titled "A".
            /// </summary>
            public IndexerCallback<SampleBuilder<T>, string> SetTitle
            {
                get
                {
                    return new IndexerCallback<SampleBuilder<T>, string>(title =>
                    {
                        vm.Title = title;

                        return this;
                    });
                }
            }

            /// <summary>
            ///     Access the view-model object.
            /// </summary>
            public ClientQuerySourceViewModel ViewModel => vm;

            #endregion Public Properties

            #region Private Fields

            private readonly ClientQuerySourceViewModel vm;

            #endregion Private Fields
        }

        #endregion SampleBuilder
    }
}
