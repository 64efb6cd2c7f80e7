// Stand-in for Syncfusion.SfListView.XForms (Syncfusion.Xamarin.SfListView), namespace
// Syncfusion.ListView.XForms: SfListView, its event arguments and enums. The list keeps its items in a
// Syncfusion.DataSource.DataSource (sorted and grouped there) and realizes one view per displayed item
// or group header through ItemTemplate / GroupHeaderTemplate, unwrapping a ViewCell root to its View.
// A tap or hold selects as SelectionMode and SelectionGesture say (SelectedItem first, then
// SelectionChanged, then ItemTapped); code that sets SelectedItem raises no event, as in the library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Syncfusion.DataSource;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum SelectionGesture
    {
        Tap,
        Hold
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    /// <summary>
    /// Only AddedItems is carried, whereas Syncfusion's version also has RemovedItems; a
    /// deselection in Multiple mode reaches handlers here as an empty AddedItems list.
    /// </summary>
    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(IList<object> addedItems)
        {
            AddedItems = addedItems;
        }

        public IList<object> AddedItems { get; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    // Named by an unwired handler in the app; nothing raises it.
    public class ScrollStateChangedEventArgs : EventArgs
    {
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).dataSource.Source = (IEnumerable)n);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).RealizeRows());

        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(
            nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).RealizeRows());

        /// <summary>
        /// Only stored: no swipe view is ever built from it here, while Syncfusion's SfListView
        /// shows this template behind an item swiped to the right.
        /// </summary>
        public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(
            nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged(n));

        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(
            nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        public static readonly BindableProperty SelectionGestureProperty = BindableProperty.Create(
            nameof(SelectionGesture), typeof(SelectionGesture), typeof(SfListView), SelectionGesture.Tap);

        /// <summary>
        /// Only stored: no row here is coloured on selection, unlike Syncfusion's SfListView, which
        /// paints selected items with this background.
        /// </summary>
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(
            nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);

        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(
            nameof(ItemSize), typeof(double), typeof(SfListView), 40d,
            propertyChanged: (b, o, n) => ((SfListView)b).RealizeRows());

        public static readonly BindableProperty GroupHeaderSizeProperty = BindableProperty.Create(
            nameof(GroupHeaderSize), typeof(double), typeof(SfListView), 40d,
            propertyChanged: (b, o, n) => ((SfListView)b).RealizeRows());

        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(
            nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None,
            propertyChanged: (b, o, n) => ((SfListView)b).RealizeRows());

        public static readonly BindableProperty AllowGroupExpandCollapseProperty = BindableProperty.Create(
            nameof(AllowGroupExpandCollapse), typeof(bool), typeof(SfListView), false);

        public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(
            nameof(AllowSwiping), typeof(bool), typeof(SfListView), false);

        /// <summary>
        /// Only stored: nothing here scrolls or stops scrolling, while Syncfusion's SfListView
        /// turns its scrolling off when this is false.
        /// </summary>
        public static readonly BindableProperty IsScrollingEnabledProperty = BindableProperty.Create(
            nameof(IsScrollingEnabled), typeof(bool), typeof(SfListView), true);

        private Syncfusion.DataSource.DataSource dataSource;
        private readonly List<View> rowViews = new List<View>();
        private readonly HashSet<(int, object)> collapsedGroups = new HashSet<(int, object)>();
        private bool syncingSelection;

        public SfListView()
        {
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += (s, e) => OnSelectedItemsChanged();
            DataSource = new Syncfusion.DataSource.DataSource();
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get { return (DataTemplate)GetValue(GroupHeaderTemplateProperty); }
            set { SetValue(GroupHeaderTemplateProperty, value); }
        }

        public DataTemplate RightSwipeTemplate
        {
            get { return (DataTemplate)GetValue(RightSwipeTemplateProperty); }
            set { SetValue(RightSwipeTemplateProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public ObservableCollection<object> SelectedItems { get; }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public SelectionGesture SelectionGesture
        {
            get { return (SelectionGesture)GetValue(SelectionGestureProperty); }
            set { SetValue(SelectionGestureProperty, value); }
        }

        public Color SelectionBackgroundColor
        {
            get { return (Color)GetValue(SelectionBackgroundColorProperty); }
            set { SetValue(SelectionBackgroundColorProperty, value); }
        }

        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        public double GroupHeaderSize
        {
            get { return (double)GetValue(GroupHeaderSizeProperty); }
            set { SetValue(GroupHeaderSizeProperty, value); }
        }

        public AutoFitMode AutoFitMode
        {
            get { return (AutoFitMode)GetValue(AutoFitModeProperty); }
            set { SetValue(AutoFitModeProperty, value); }
        }

        public bool AllowGroupExpandCollapse
        {
            get { return (bool)GetValue(AllowGroupExpandCollapseProperty); }
            set { SetValue(AllowGroupExpandCollapseProperty, value); }
        }

        public bool AllowSwiping
        {
            get { return (bool)GetValue(AllowSwipingProperty); }
            set { SetValue(AllowSwipingProperty, value); }
        }

        public bool IsScrollingEnabled
        {
            get { return (bool)GetValue(IsScrollingEnabledProperty); }
            set { SetValue(IsScrollingEnabledProperty, value); }
        }

        public Syncfusion.DataSource.DataSource DataSource
        {
            get { return dataSource; }
            set
            {
                if (dataSource != null)
                    dataSource.PropertyChanged -= OnDataSourceChanged;
                dataSource = value;
                dataSource.PropertyChanged += OnDataSourceChanged;
                dataSource.Source = ItemsSource;
            }
        }

        // For the device host: the realized rows in display order. Each row's BindingContext is its
        // item, or a GroupResult for a group header; items of a collapsed group are left out.
        public IReadOnlyList<View> RowViews
        {
            get { return rowViews; }
        }

        public void RefreshView()
        {
            dataSource.Refresh();
        }

        // For the device host: what a tap on the row of itemData does. A group header collapses or
        // expands when AllowGroupExpandCollapse is set.
        public void TapItem(object itemData)
        {
            if (SelectionGesture == SelectionGesture.Tap && !(itemData is GroupResult))
                Select(itemData);
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(itemData));
            if (itemData is GroupResult group && AllowGroupExpandCollapse)
            {
                var key = (group.Level, group.Key);
                if (!collapsedGroups.Remove(key))
                    collapsedGroups.Add(key);
                RealizeRows();
            }
        }

        // For the device host: what a long press on the row of itemData does.
        public void HoldItem(object itemData)
        {
            if (SelectionGesture == SelectionGesture.Hold && !(itemData is GroupResult))
                Select(itemData);
        }

        // For the device host: a swipe on the row of itemData, from its start to its end.
        public void SwipeItem(object itemData)
        {
            if (AllowSwiping && !(itemData is GroupResult))
                SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(itemData));
        }

        private void Select(object itemData)
        {
            var added = new List<object>();
            syncingSelection = true;
            if (SelectionMode == SelectionMode.Single && !Equals(SelectedItem, itemData))
            {
                SelectedItems.Clear();
                SelectedItems.Add(itemData);
                SelectedItem = itemData;
                added.Add(itemData);
            }
            else if (SelectionMode == SelectionMode.Multiple)
            {
                if (SelectedItems.Remove(itemData))
                {
                    SelectedItem = SelectedItems.LastOrDefault();
                }
                else
                {
                    SelectedItems.Add(itemData);
                    SelectedItem = itemData;
                    added.Add(itemData);
                }
            }
            else
            {
                syncingSelection = false;
                return;
            }
            syncingSelection = false;
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(added));
        }

        private void OnSelectedItemChanged(object item)
        {
            if (syncingSelection)
                return;
            syncingSelection = true;
            if (item == null || SelectionMode != SelectionMode.Multiple)
                SelectedItems.Clear();
            if (item != null && SelectionMode != SelectionMode.None && !SelectedItems.Contains(item))
                SelectedItems.Add(item);
            syncingSelection = false;
        }

        private void OnSelectedItemsChanged()
        {
            if (syncingSelection)
                return;
            syncingSelection = true;
            SelectedItem = SelectedItems.LastOrDefault();
            syncingSelection = false;
        }

        private void OnDataSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Syncfusion.DataSource.DataSource.DisplayItems))
                RealizeRows();
        }

        /// <summary>
        /// Builds a view for every displayed row at once and rebuilds all of them on each change,
        /// whereas Syncfusion's SfListView creates views only for rows in sight and reuses them.
        /// </summary>
        private void RealizeRows()
        {
            foreach (var row in rowViews)
                (row.Parent is ViewCell cell ? (Element)cell : row).Parent = null;
            rowViews.Clear();
            if (dataSource == null)
                return;
            var hiddenBelowLevel = 0;
            foreach (var item in dataSource.DisplayItems)
            {
                var group = item as GroupResult;
                if (hiddenBelowLevel > 0)
                {
                    if (group == null || group.Level > hiddenBelowLevel)
                        continue;
                    hiddenBelowLevel = 0;
                }
                var view = group != null
                    ? CreateRow(GroupHeaderTemplate, item, GroupHeaderSize)
                    : CreateRow(ItemTemplate, item, ItemSize);
                if (view != null)
                    rowViews.Add(view);
                if (group != null && collapsedGroups.Contains((group.Level, group.Key)))
                    hiddenBelowLevel = group.Level;
            }
        }

        private View CreateRow(DataTemplate template, object item, double size)
        {
            if (template == null)
                return null;
            var content = template.CreateContent();
            var cell = content as ViewCell;
            var view = cell != null ? cell.View : content as View;
            if (view == null)
                return null;
            Element root = cell != null ? (Element)cell : view;
            root.BindingContext = item;
            root.Parent = this;
            if (AutoFitMode == AutoFitMode.None)
                view.HeightRequest = size;
            return view;
        }
    }
}
