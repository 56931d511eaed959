/*
 * A run tree that mirrors a statement tree: each StatementRun pairs a Statement with its own
 * ExecutionStatus, holds child runs and knows its parent. Children are serialized as a plain list.
 * Additions made through GetStatements pass through NotifyCollection, which sets the child's
 * Parent on add and clears it on removal. Parent is not serialized, and IsReference keeps shared
 * run instances as single objects in the serialized graph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Batch.Statements
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = true)]
    public class StatementRun
    {
        [DataMember]
        public List<StatementRun> Statements { get; set; } = new List<StatementRun>();

        private NotifyCollection<StatementRun> _notifyStatements;

        public StatementRun(Statement statement, ExecutionStatus status)
        {
            Statement = statement;
            Status = status;
            // Builds the parent-linking wrapper here; GetStatements recreates it lazily when the
            // constructor did not run, as with DataContractSerializer deserialization.
            _notifyStatements = CreateNotifyCollection();
        }

        private NotifyCollection<StatementRun> CreateNotifyCollection()
        {
            return new NotifyCollection<StatementRun>(Statements, item => { item.Parent = this; }, item =>
            {
                // Clears Parent only if it still points at this run, so a child already moved
                // under another run keeps its new parent.
                if (item.Parent == this)
                {
                    item.Parent = null;
                }
            });
        }

        /// <summary>
        /// Set only by the wrapper's Add, never by serialization, so runs added straight to
        /// Statements have no Parent.
        /// </summary>
        public StatementRun Parent { get; set; }

        [DataMember]
        public Statement Statement { get; set; }

        [DataMember]
        public ExecutionStatus Status { get; set; }

        public ExecutionStatus GetStatus()
        {
            // Lazily creates a status when none was set or deserialized.
            return Status ?? (Status = new ExecutionStatus());
        }

        public NotifyCollection<StatementRun> GetStatements()
        {
            return _notifyStatements ?? (_notifyStatements = CreateNotifyCollection());
        }

        public bool IsSkip { get; set; }

        public override string ToString()
        {
            return $"{Statement.ToString()} ({GetStatus().State})";
        }
    }

    /// <summary>
    /// Passes every operation through to the wrapped list, which it holds by reference, and calls
    /// OnAdd after each Add and OnRemove after each Remove.
    /// </summary>
    public class NotifyCollection<T> : ICollection<T>
    {
        private readonly List<T> _decorated;

        public NotifyCollection(List<T> decorated, Action<T> onAdd, Action<T> onRemove)
        {
            OnAdd = onAdd;
            OnRemove = onRemove;
            _decorated = decorated;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _decorated.GetEnumerator();
        }

        private Action<T> OnAdd { get; }
        private Action<T> OnRemove { get; }

        public void Add(T item)
        {
            _decorated.Add(item);
            OnAdd(item);
        }

        public void Clear()
        {
            // Clear calls no callback, so cleared items keep whatever Parent they had.
            _decorated.Clear();
        }

        public bool Contains(T item)
        {
            return _decorated.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _decorated.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            bool removeResult = _decorated.Remove(item);
            // Runs even when the item was not in the list; the return value still reports whether
            // it was.
            OnRemove(item);
            return removeResult;
        }

        public int Count => _decorated.Count;

        public bool IsReadOnly => false;
    }
}
