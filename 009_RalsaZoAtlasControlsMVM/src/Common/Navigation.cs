/*
 * Keeps an ordered history of pages and marks one of them as Active. It offers commands to move to
 * the previous or next page, and a back command that discards the current page. SetActive with
 * isUpdate true calls Update, which passes the refresh on to the active page when that page
 * implements IUpdateListener. Pages are plain objects compared by their own equality, and Push
 * ignores null, so the history holds no null entries.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Common;
using System.Collections.ObjectModel;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class Navigation : ViewModelBase, IUpdateListener
    {
        private readonly ObservableCollection<object> _pages = new ObservableCollection<object>();
        private object _active;

        public ObservableCollection<object> Pages => _pages;

        public object Active
        {
            get { return _active; }
            set { Set(() => Active, ref _active, value); }
        }

        public void SetActive(object item, bool isUpdate)
        {
            Active = item;

            if (isUpdate)
            {
                Update();
            }
        }

        public RelayCommand BackCommand
        {
            get
            {
                return new RelayCommand(this.OnBackCommandExecute, OnBackCommandCanExecute);
            }
        }

        bool OnBackCommandCanExecute()
        {
            try
            {
                // Back is possible only when the active page is in the history and is not the
                // first page.
                return Active != null && Pages.Contains(Active) && Pages.FirstOrDefault() != Active;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected navigation error when evaluating BackCommand.CanExecute", ex);
                return false;
            }
        }

        void OnBackCommandExecute()
        {
            try
            {
                // Back first removes every page after the current one, then the current page, and
                // activates whatever is now last. With [A,B,C] and B active, this leaves [A] with
                // A active.
                var currentPage = this.Active;
                this.PopUntilContent(currentPage);
                this.Pages.Remove(currentPage);
                var previous = this.Pages.LastOrDefault();
                // If the history is now empty, Active still points at the removed page.
                if (previous != null)
                {
                    SetActive(previous, true);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected navigation error when going back", ex);
            }
        }

        public RelayCommand PreviousCommand
        {
            get
            {
                // Unlike Back, Previous keeps the later pages: from [A,B,C] with C active, it
                // activates B and the history is unchanged.
                return new RelayCommand(
                    () => this.GoBack(),
                    () => this.Active != null && this.Pages.IndexOf(this.Active) > 0);
            }
        }

        public void GoBack()
        {
            var idx = Pages.IndexOf(Active) - 1;
            this.SetActive(Pages[idx], true);
        }

        public RelayCommand NextCommand
        {
            get
            {
                // Next activates the page just after the active one without changing the history.
                return new RelayCommand(
                    () => this.SetActive(this.Pages[this.Pages.IndexOf(this.Active) + 1], true),
                    () => this.Active != null && this.Pages.Contains(this.Active) && this.Pages.IndexOf(this.Active) < this.Pages.Count - 1);
            }
        }

        public void Push(object item)
        {
            if (item != null)
            {
                this.Pages.Add(item);
            }
        }

        /// <summary>
        /// The item becomes active even when it is null, in which case nothing is pushed. isUpdate
        /// defaults to false, so no refresh is triggered.
        /// </summary>
        public void PushActive(object item, bool isUpdate = false)
        {
            this.Push(item);
            this.SetActive(item, isUpdate);
        }

        public void Clear()
        {
            this.Pages.Clear();
            this.Active = null;
        }

        public void Update()
        {
            if (Active is IUpdateListener listener)
            {
                listener.Update();
            }
        }

        public void PopUntilContent(object content)
        {
            // Nothing is removed when content is null, is not in the history, or is already last.
            if (content != null && Pages.Contains(content) && this.Pages.LastOrDefault() != content)
            {
                var startIndex = this.Pages.IndexOf(content) + 1;
                // The pages after content are copied to an array first, because removing from the
                // collection while enumerating it would throw.
                var removeList = this.Pages.Skip(startIndex).ToArray();
                foreach(var page in removeList)
                {
                    this.Pages.Remove(page);
                }
            }
        }

        public void ClearForwardHistory()
        {
            // Drops every page after the active one, so a page pushed next follows it directly.
            PopUntilContent(this.Active);
        }
    }
}
