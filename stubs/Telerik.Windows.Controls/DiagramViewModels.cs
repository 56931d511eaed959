// Stand-in for Telerik UI for WPF (not served): the diagram view-model bases that part 009 derives from.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Diagrams.Extensions.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
            => OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
    }

    public class NodeViewModelBase : ViewModelBase
    {
        private double _width, _height;

        public double Width
        {
            get => _width;
            set { _width = value; OnPropertyChanged(nameof(Width)); }
        }

        public double Height
        {
            get => _height;
            set { _height = value; OnPropertyChanged(nameof(Height)); }
        }
    }
}

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    using Telerik.Windows.Diagrams.Extensions.ViewModels;

    public class ContainerNodeViewModelBase<T> : NodeViewModelBase
    {
        public ObservableCollection<T> InternalItems { get; } = new ObservableCollection<T>();

        public virtual bool AddItem(object item)
        {
            if (!(item is T node) || InternalItems.Contains(node)) return false;
            InternalItems.Add(node);
            return true;
        }

        public virtual bool RemoveItem(object item) => item is T node && InternalItems.Remove(node);
    }

    public class LinkViewModelBase<T> : ViewModelBase
    {
        public LinkViewModelBase(T source, T target)
        {
            Source = source;
            Target = target;
        }

        public T Source { get; set; }

        public T Target { get; set; }
    }

    public class ObservableGraphSourceBase<TNode, TLink>
    {
        public ObservableCollection<TNode> InternalItems { get; } = new ObservableCollection<TNode>();

        public ObservableCollection<TLink> InternalLinks { get; } = new ObservableCollection<TLink>();

        public virtual void AddNode(TNode node) => InternalItems.Add(node);

        public virtual void AddLink(TLink link) => InternalLinks.Add(link);
    }
}
