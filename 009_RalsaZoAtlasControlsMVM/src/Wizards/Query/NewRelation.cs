/*
 * Models a join between queries as a list of field joins that pair a source LinkField with a
 * target FieldVM. A NewRelation keeps each join's Relation back-pointer in step with its
 * FieldJoins through a collection-changed handler. A join uses that pointer to call
 * OnRelationChanged on the relation's ServerQueryVm.ClientQueryVm whenever either side changes.
 * Duplicate needs the FieldsLookup that NewDataSource.Duplicate fills, so data sources must be
 * copied first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public class NewRelation : ViewModelBase
    {
        private DataSourceJoinMode _joinMode;

        private readonly ObservableCollection<NewFieldJoin> _fieldJoins = new ObservableCollection<NewFieldJoin>();

        public NewRelation()
        {
            // Uses WPF's weak-event manager, so the collection holds no strong reference through
            // this handler.
            CollectionChangedEventManager.AddHandler(FieldJoins, OnFieldJoinsCollectionChanged);
        }

        /// <summary>
        /// Clears the back-pointer on removed joins and then reassigns it on every current join, so
        /// the links are right after any add, remove or replace.
        /// </summary>
        private void OnFieldJoinsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var oldJoin in e.OldItems.OfType<NewFieldJoin>())
                {
                    oldJoin.Relation = null;
                }
            }
            foreach (var join in FieldJoins)
            {
                join.Relation = this;
            }
        }

        public ObservableCollection<NewFieldJoin> FieldJoins
        {
            get { return _fieldJoins; }
        }

        public DataSourceJoinMode JoinMode
        {
            get
            {
                return _joinMode;
            }
            set
            {
                this.Set(() => this.JoinMode, ref _joinMode, value);
            }
        }

        /// <summary>
        /// True for an empty list, since All holds vacuously.
        /// </summary>
        public bool IsValidRelation
        {
            get { return FieldJoins.All(f => f.IsValidLink); }
        }

        public NewRelation Duplicate(DuplicateLookup lookup)
        {
            NewRelation relNew = new NewRelation() { JoinMode = JoinMode };
            foreach (var join in FieldJoins)
            {
                // The target is remapped to its copy and throws if it is missing from
                // FieldsLookup. SourceField is reused as the same object, not copied.
                FieldVM fNew = join.TargetFieldVm != null ? lookup.FieldsLookup[join.TargetFieldVm] : null;
                NewFieldJoin joinNew = new NewFieldJoin() { SourceField = join.SourceField, TargetFieldVm = fNew };
                relNew.FieldJoins.Add(joinNew);
            }
            return relNew;
        }

        public void RemoveFieldUsage(FieldVM fieldVm)
        {
            foreach (var fieldJoin in FieldJoins)
            {
                fieldJoin.RemoveFieldUsage(fieldVm);
            }
        }

        public bool IsUsingField(FieldVM fieldVm)
        {
            return FieldJoins.Any(f => f.IsUsingField(fieldVm));
        }

        public List<NewFieldJoin> GetJoinsUsingField(FieldVM fieldVm)
        {
            return FieldJoins.Where(join => join.IsUsingField(fieldVm)).ToList();
        }

        public int GetSourceQueryIndex()
        {
            var join = FieldJoins.FirstOrDefault(fieldJoin => fieldJoin.SourceField != null);
            if (join != null)
                return join.SourceField.SourceQueryIndex;
            // -1 when no join has a source field yet.
            return -1;
        }

        public void RemoveFieldJoin(NewFieldJoin fieldJoin)
        {
            // Removing the join triggers the collection handler, which clears its Relation. The
            // change is then announced here because the join can no longer reach the query itself.
            FieldJoins.Remove(fieldJoin);
            if (ServerQueryVm != null && ServerQueryVm.ClientQueryVm != null)
            {
                ServerQueryVm.ClientQueryVm.OnRelationChanged();
            }
        }

        public ServerQueryVM ServerQueryVm { get; set; }
    }

    public class NewFieldJoin : ViewModelBase
    {
        private LinkField _sourceField;
        private FieldVM _targetFieldVm;

        public LinkField SourceField
        {
            get { return _sourceField; }
            set
            {
                if (this.Set(() => this.SourceField, ref _sourceField, value))
                {
                    RaiseRelationChanged();
                }
            }
        }

        /// <summary>
        /// Does nothing until the join belongs to a relation whose ServerQueryVm and ClientQueryVm
        /// are both set.
        /// </summary>
        private void RaiseRelationChanged()
        {
            if (Relation != null && Relation.ServerQueryVm != null && Relation.ServerQueryVm.ClientQueryVm != null)
            {
                Relation.ServerQueryVm.ClientQueryVm.OnRelationChanged();
            }
        }

        public FieldVM TargetFieldVm
        {
            get { return _targetFieldVm; }
            set
            {
                if (this.Set(() => this.TargetFieldVm, ref _targetFieldVm, value))
                {
                    RaiseRelationChanged();
                }
            }
        }

        public bool IsValidLink
        {
            get { return SourceField != null && TargetFieldVm != null; }
        }

        public NewRelation Relation { get; set; }

        public bool IsUsingField(FieldVM fieldVm)
        {
            // Reads as (source set and source FieldVm is fieldVm) or target is fieldVm. Both
            // checks compare references.
            return SourceField != null && SourceField.FieldVm == fieldVm || TargetFieldVm == fieldVm;
        }

        public void RemoveFieldUsage(FieldVM fieldVm)
        {
            // The source side matches through FieldVM.IsEqual (name, source key and query), while
            // the target side below needs the same instance. Clearing either side goes through its
            // setter, so the change is announced.
            if (SourceField != null && SourceField.FieldVm.IsEqual(fieldVm))
            {
                SourceField = null;
            }
            if (TargetFieldVm == fieldVm)
            {
                TargetFieldVm = null;
            }
        }
    }
}
