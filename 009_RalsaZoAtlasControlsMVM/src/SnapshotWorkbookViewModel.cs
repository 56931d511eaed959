/*
 * Backs a confirmation dialog for snapshotting a workbook. The host fills in the three counts and
 * the Snapshot action, and the view binds to text, colour and notice properties that all depend on
 * whether the counts add up to more than zero. Running the command calls Snapshot if it is set and
 * then raises CloseRequest, even when there was nothing to remove.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class SnapshotWorkbookViewModel : ViewModelBase, IViewModelDialog
    {
        public event Action CloseRequest;

        public int QueryCount { get; set; }

        public int FormulaCount { get; set; }

        public int PublishedFormulaCount { get; set; }

        public Action Snapshot { get; set; }

        /// <summary>
        /// A new command is built on every read of this property.
        /// </summary>
        public RelayCommand SnapshotCommand => new RelayCommand(() =>
        {
            if (Snapshot != null)
            {
                Snapshot();
            }
            this.Close();
        });

        private void Close()
        {
            if (CloseRequest != null)
            {
                this.CloseRequest();
            }
        }

        public string SnapshotCommandText
        {
            get
            {
                if (!this.HasAtlasObjects) return "Close";
                return "Snapshot workbook";
            }
        }

        public string ActionBackground
        {
            get
            {
                if (this.HasAtlasObjects) return "#02a662";
                return "#a3171e";
            }
        }

        public string ActionDescription {
            get
            {
                if (this.HasAtlasObjects) return string.Format("{0} Atlas objects will be removed from this workbook", this.AtlasObjectCount);
                return string.Format("There are no Atlas functions or Reports used in this workbook");
            }
        }

        /// <summary>
        /// With 2 queries, 3 formulas and 0 published formulas, the total is 5, which gives the
        /// green background, the Snapshot workbook label and a description naming 5 objects.
        /// </summary>
        private bool HasAtlasObjects { get { return !this.AtlasObjectCount.Equals(0); } }

        private int AtlasObjectCount { get { return this.FormulaCount + this.PublishedFormulaCount + this.QueryCount; } }

        public string NoticeLine0
        {
            get
            {
                if (!this.HasAtlasObjects) return null;
                return "This process is not reversible !";
            }
        }
    }
}
