using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace DRAVEVIO.MainApp {
    /// <summary>
    /// To be used as binding member in place of ObservableCollection when
    /// item properties need to cause change notifications from the collection
    /// (same as regular ObservableCollection otherwise)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableMemberCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged {
        
        public ObservableMemberCollection() : base() {
            // Hooks each added item's PropertyChanged so a change inside an item raises a
            // collection Reset.
            this.CollectionChanged += this.ObservableMemberCollection_CollectionChanged;
        }

        private void ObservableMemberCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch(e.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach (T item in e.NewItems) {
                        item.PropertyChanged += item_PropertyChanged;
                    }
                    break;
                // Unsubscribe removed items so they no longer raise resets; a replaced item is
                // unsubscribed and its replacement subscribed. Clear is handled in ClearItems,
                // since the Reset it raises no longer holds the items.
                case NotifyCollectionChangedAction.Remove:
                    foreach (T item in e.OldItems) {
                        item.PropertyChanged -= item_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (T item in e.OldItems) {
                        item.PropertyChanged -= item_PropertyChanged;
                    }
                    goto case NotifyCollectionChangedAction.Add;
            }
        }

        protected override void ClearItems() {
            foreach (T item in this) {
                item.PropertyChanged -= item_PropertyChanged;
            }
            base.ClearItems();
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            //this causes any binding to update the content of the collection
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
