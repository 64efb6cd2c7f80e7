// Stand-in for Syncfusion.Buttons.XForms (SfRadioButton, SfRadioGroup, StateChangedEventArgs): a
// radio button whose IsChecked raises StateChanged, and a stack layout group in which checking one
// button unchecks its siblings.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfRadioButton : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton), null);

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SfRadioButton), false,
                BindingMode.TwoWay, propertyChanged: OnIsCheckedChanged);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfRadioButton), Color.Default);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfRadioButton), 14d);

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// What a tap does: an enabled radio button becomes checked (a checked one stays checked).
        /// </summary>
        public void SendClicked()
        {
            if (IsEnabled)
            {
                IsChecked = true;
            }
        }

        static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (SfRadioButton)bindable;

            // Siblings are unchecked first, so the newly checked button reports its state last.
            if ((bool)newValue && button.Parent is SfRadioGroup group)
            {
                foreach (var child in group.Children)
                {
                    if (child != button && child is SfRadioButton sibling && sibling.IsChecked)
                    {
                        sibling.IsChecked = false;
                    }
                }
            }

            button.StateChanged?.Invoke(button, new StateChangedEventArgs());
        }
    }

    public class SfRadioGroup : StackLayout
    {
    }

    public class StateChangedEventArgs : EventArgs
    {
    }
}
