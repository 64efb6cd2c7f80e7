// Stand-in for Syncfusion.SfTabView.XForms (SfTabView, SfTabItem, TabItemCollection,
// SelectionIndicatorSettings, SelectionChangedEventArgs): a layout holding its tab items and showing
// the selected one; changing SelectedIndex switches the tab and raises SelectionChanged.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    [ContentProperty(nameof(Items))]
    public class SfTabView : Layout<View>
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0,
                BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);

        public static readonly BindableProperty TabHeightProperty =
            BindableProperty.Create(nameof(TabHeight), typeof(double), typeof(SfTabView), 48d);

        public static readonly BindableProperty TabWidthProperty =
            BindableProperty.Create(nameof(TabWidth), typeof(double), typeof(SfTabView), -1d);

        public static readonly BindableProperty SelectionIndicatorSettingsProperty =
            BindableProperty.Create(nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfTabView), null);

        public SfTabView()
        {
            Items = new TabItemCollection();
            Items.CollectionChanged += OnItemsChanged;
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// The tabs. Every tab stays a child of the view (so its bindings stay live); only
        /// Items[SelectedIndex] is laid out and shown.
        /// </summary>
        public TabItemCollection Items { get; }

        /// <summary>
        /// Position of the shown tab in Items. Setting it is what a tap on a tab header does.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public double TabHeight
        {
            get { return (double)GetValue(TabHeightProperty); }
            set { SetValue(TabHeightProperty, value); }
        }

        public double TabWidth
        {
            get { return (double)GetValue(TabWidthProperty); }
            set { SetValue(TabWidthProperty, value); }
        }

        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get { return (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty); }
            set { SetValue(SelectionIndicatorSettingsProperty, value); }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // The headers take TabHeight at the top; the selected tab fills the rest.
            var index = SelectedIndex;
            if (index >= 0 && index < Items.Count)
            {
                var region = new Rectangle(x, y + TabHeight, width, Math.Max(0, height - TabHeight));
                LayoutChildIntoBoundingRegion(Items[index], region);
            }
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    Children.Insert(e.NewStartingIndex + i, (SfTabItem)e.NewItems[i]);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (SfTabItem item in e.OldItems)
                {
                    Children.Remove(item);
                }
            }
            else
            {
                Children.Clear();
                foreach (var item in Items)
                {
                    Children.Add(item);
                }
            }
        }

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (SfTabView)bindable;
            tabView.InvalidateLayout();
            tabView.SelectionChanged?.Invoke(tabView, new SelectionChangedEventArgs((int)newValue));
        }
    }

    /// <summary>
    /// One tab: its header Title and the Content shown while it is selected.
    /// </summary>
    public class SfTabItem : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem), null);

        public static readonly BindableProperty TitleFontSizeProperty =
            BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(SfTabItem), 14d);

        public static readonly BindableProperty SelectionColorProperty =
            BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public double TitleFontSize
        {
            get { return (double)GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }

        public Color SelectionColor
        {
            get { return (Color)GetValue(SelectionColorProperty); }
            set { SetValue(SelectionColorProperty, value); }
        }
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    /// <summary>
    /// The strip under the selected tab header.
    /// </summary>
    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index)
        {
            Index = index;
        }

        /// <summary>
        /// Position of the newly selected tab.
        /// </summary>
        public int Index { get; }
    }
}
