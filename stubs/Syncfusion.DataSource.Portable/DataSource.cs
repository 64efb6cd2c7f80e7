// Stand-in for Syncfusion.DataSource.Portable (Syncfusion.Xamarin.DataSource), namespace
// Syncfusion.DataSource: DataSource, SortDescriptor, GroupDescriptor, ListSortDirection and the group
// object (GroupResult) that group header templates bind to. It really sorts and groups the source
// items by property name; a property name the items do not have sorts or groups nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Syncfusion.DataSource
{
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }

    public class SortDescriptorCollection : ObservableCollection<SortDescriptor>
    {
    }

    public class GroupDescriptorCollection : ObservableCollection<GroupDescriptor>
    {
    }

    // One group in DisplayItems: the key shared by its items, its depth (1 for the first
    // GroupDescriptor) and the items under it.
    public class GroupResult
    {
        public GroupResult(object key, int level, IEnumerable items)
        {
            Key = key;
            Level = level;
            Items = items;
        }

        public object Key { get; }
        public int Level { get; }
        public IEnumerable Items { get; }
    }

    public class DataSource : INotifyPropertyChanged
    {
        private IEnumerable source;
        private readonly List<object> displayItems = new List<object>();

        public DataSource()
        {
            SortDescriptors = new SortDescriptorCollection();
            GroupDescriptors = new GroupDescriptorCollection();
            DisplayItems = new ReadOnlyCollection<object>(displayItems);
            SortDescriptors.CollectionChanged += OnDescriptorsChanged;
            GroupDescriptors.CollectionChanged += OnDescriptorsChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SortDescriptorCollection SortDescriptors { get; }

        public GroupDescriptorCollection GroupDescriptors { get; }

        // The source items sorted, with a GroupResult ahead of each group's items when grouped.
        public ReadOnlyCollection<object> DisplayItems { get; }

        public IEnumerable Source
        {
            get { return source; }
            set
            {
                if (source is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= OnSourceChanged;
                source = value;
                if (source is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += OnSourceChanged;
                Refresh();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Source)));
            }
        }

        public void Refresh()
        {
            displayItems.Clear();
            if (source != null)
                AddGroups(Sort(source.Cast<object>().ToList()), 1);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayItems)));
        }

        private void OnDescriptorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private List<object> Sort(List<object> items)
        {
            IOrderedEnumerable<object> ordered = null;
            foreach (var descriptor in SortDescriptors)
            {
                var name = descriptor.PropertyName;
                Func<object, object> key = item => ValueOf(item, name);
                var descending = descriptor.Direction == ListSortDirection.Descending;
                if (ordered == null)
                    ordered = descending ? items.OrderByDescending(key, ValueComparer.Instance) : items.OrderBy(key, ValueComparer.Instance);
                else
                    ordered = descending ? ordered.ThenByDescending(key, ValueComparer.Instance) : ordered.ThenBy(key, ValueComparer.Instance);
            }
            return ordered == null ? items : ordered.ToList();
        }

        // Groups are ordered by key; items keep their sorted order inside a group.
        private void AddGroups(List<object> items, int level)
        {
            if (level > GroupDescriptors.Count)
            {
                displayItems.AddRange(items);
                return;
            }
            var name = GroupDescriptors[level - 1].PropertyName;
            var groups = items.GroupBy(item => ValueOf(item, name)).OrderBy(group => group.Key, ValueComparer.Instance);
            foreach (var group in groups)
            {
                var members = group.ToList();
                displayItems.Add(new GroupResult(group.Key, level, members));
                AddGroups(members, level + 1);
            }
        }

        private static object ValueOf(object item, string propertyName)
        {
            if (item == null || string.IsNullOrEmpty(propertyName))
                return null;
            var property = item.GetType().GetRuntimeProperty(propertyName);
            return property?.GetValue(item);
        }

        private class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                    return x == null ? (y == null ? 0 : -1) : 1;
                if (x is IComparable comparable && x.GetType() == y.GetType())
                    return comparable.CompareTo(y);
                return 0;
            }
        }
    }
}
