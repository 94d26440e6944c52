using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace TormeLia
{
    /// <summary>
    /// An ObservableCollection that also raises a collection Reset when a property of one of its
    /// items changes, so sorted or filtered views over it (e.g. by DisplayText) refresh.
    /// </summary>
    public class ItemsChangeObservableCollection<T> : ObservableCollection<T>
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                Subscribe(e.NewItems);
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                Unsubscribe(e.OldItems);
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                Unsubscribe(e.OldItems);
                Subscribe(e.NewItems);
            }
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Clear raises a Reset whose arguments carry no old items, so handlers must be detached
        /// from every item here, before the base empties the list.
        /// </summary>
        protected override void ClearItems()
        {
            Unsubscribe(this);
            base.ClearItems();
        }

        private void Subscribe(IList items)
        {
            if (items == null) return;
            foreach (object item in items)
                if (item is INotifyPropertyChanged npc)
                    npc.PropertyChanged += Item_PropertyChanged;
        }

        private void Unsubscribe(IEnumerable items)
        {
            if (items == null) return;
            foreach (object item in items)
                if (item is INotifyPropertyChanged npc)
                    npc.PropertyChanged -= Item_PropertyChanged;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base method is called directly, so this Reset skips the override above and
            // subscribes nothing; each item property change refreshes whole views.
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
