// Stand-in for Syncfusion.SfComboBox.XForms (SfComboBox, SelectionChangedEventArgs): a drop-down
// over DataSource (or the ComboBoxSource strings) whose SelectedItem and SelectedIndex follow each
// other and raise SelectionChanged; items show their DisplayMemberPath property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: OnSourceChanged);

        public static readonly BindableProperty ComboBoxSourceProperty =
            BindableProperty.Create(nameof(ComboBoxSource), typeof(IList<string>), typeof(SfComboBox), null,
                propertyChanged: OnSourceChanged);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null,
                BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1,
                propertyChanged: OnSelectedIndexChanged);

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox), null);

        /// <summary>
        /// In this stub, ItemTemplate, Watermark, WatermarkColor, TextColor and ShowClearButton are
        /// only stored, because the control draws nothing. SfComboBox uses them in its entry and
        /// its drop-down.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfComboBox), null);

        public static readonly BindableProperty WatermarkProperty =
            BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfComboBox), null);

        public static readonly BindableProperty WatermarkColorProperty =
            BindableProperty.Create(nameof(WatermarkColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty ShowClearButtonProperty =
            BindableProperty.Create(nameof(ShowClearButton), typeof(bool), typeof(SfComboBox), true);

        bool syncing;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Plain strings to choose from, used when DataSource is not set.
        /// </summary>
        public IList<string> ComboBoxSource
        {
            get { return (IList<string>)GetValue(ComboBoxSourceProperty); }
            set { SetValue(ComboBoxSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Position of SelectedItem in the items, or -1. Setting it picks that item, which is what
        /// a host does to act as a user choosing from the drop-down.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public Color WatermarkColor
        {
            get { return (Color)GetValue(WatermarkColorProperty); }
            set { SetValue(WatermarkColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public bool ShowClearButton
        {
            get { return (bool)GetValue(ShowClearButtonProperty); }
            set { SetValue(ShowClearButtonProperty, value); }
        }

        /// <summary>
        /// The items the drop-down lists: DataSource, or else ComboBoxSource.
        /// </summary>
        public IList<object> Items
        {
            get
            {
                var source = DataSource ?? ComboBoxSource;
                return source == null ? new List<object>() : source.Cast<object>().ToList();
            }
        }

        /// <summary>
        /// The text the drop-down shows for an item: its DisplayMemberPath property (a dotted path
        /// is followed), or the item itself.
        /// </summary>
        public string GetDisplayText(object item)
        {
            var value = item;
            if (!string.IsNullOrEmpty(DisplayMemberPath))
            {
                foreach (var name in DisplayMemberPath.Split('.'))
                {
                    if (value == null)
                    {
                        break;
                    }

                    var property = value.GetType().GetRuntimeProperty(name);
                    value = property?.GetValue(value);
                }
            }

            return value?.ToString() ?? string.Empty;
        }

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // New items keep the current SelectedItem and only move its index.
            var comboBox = (SfComboBox)bindable;
            comboBox.syncing = true;
            comboBox.SelectedIndex = comboBox.Items.IndexOf(comboBox.SelectedItem);
            comboBox.syncing = false;
        }

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            if (comboBox.syncing)
            {
                return;
            }

            var items = comboBox.Items;
            var index = (int)newValue;
            comboBox.SelectedItem = index >= 0 && index < items.Count ? items[index] : null;
        }

        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            comboBox.syncing = true;
            comboBox.SelectedIndex = comboBox.Items.IndexOf(newValue);
            comboBox.syncing = false;

            comboBox.SelectionChanged?.Invoke(comboBox, new SelectionChangedEventArgs(newValue));
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        /// <summary>
        /// The newly selected item.
        /// </summary>
        public object Value { get; }
    }
}
