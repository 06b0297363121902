/*
 * Turns a property change on any watched item into a single-item Replace notification, with that
 * item as both the old and new entry, so listeners like the bar chart can update one entry in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace XF_Plugins_Charting.Models
{
    public class PropertyWatchingObservableCollection<T> : ObservableCollection<T>
        where T : INotifyPropertyChanged
    {
        /// <summary>
        /// This hides rather than overrides the base Add, so only items added through this type's
        /// Add are watched; Insert, or Add called through a base-class reference, skips the
        /// subscription.
        /// </summary>
        public new void Add(T item)
        {
            item.PropertyChanged += ItemOnPropertyChanged;
            base.Add(item);
        }

        void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A removed item keeps this handler; its changes are no longer the collection's.
            if (!Contains((T) sender))
                return;

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new List<T> { (T) sender }, new List<T> { (T) sender }));
        }
    }
}
