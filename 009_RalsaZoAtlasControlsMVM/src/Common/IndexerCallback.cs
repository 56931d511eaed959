/*
 * Lets a caller pass arguments through indexer syntax by wrapping a function that the indexer
 * invokes. The function's return value becomes the indexer's value, which is how SampleBuilder's
 * SetTitle hands back the builder for chaining. The two classes differ only in taking one or two
 * index arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    /// <summary>
    ///  Enabling code to call with indexers
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class IndexerCallback<TCallback,TValue>
    {
        /// <summary>
        /// Invoked on every indexer read, so a null callback makes the indexer throw.
        /// </summary>
        private readonly Func<TValue, TCallback> _callback;
        
        // Parameters enables passing in in the dot net indexers ex. pid = true; 
        public TCallback this[TValue value] => _callback.Invoke(value);

        public IndexerCallback(Func<TValue, TCallback> callback)
        {
            _callback = callback;
        }
    }

    /// <summary>
    ///  Enabling code to call with indexers
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class IndexerCallback<TCallback, TValue, TValue2>
    {
        private readonly Func<TValue,TValue2, TCallback> _callback;

        // Parameters enables passing in in the dot net indexers ex. pid = true; 
        public TCallback this[TValue value, TValue2 value2] => _callback.Invoke(value, value2);

        public IndexerCallback(Func<TValue, TValue2, TCallback> callback)
        {
            _callback = callback;
        }
    }
}
