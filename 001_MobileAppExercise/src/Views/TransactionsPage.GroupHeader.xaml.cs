/*
 * Builds the group header template for the transactions list, along with the resource lookup it
 * depends on. Each header is a grid 25 units high. Its background and padding both come from the
 * group's Level through the TemplateConverter. On the left, the group key is formatted by
 * transactionGroupingConverter; on the right, a summary of the group's Items comes from
 * GroupSummary. FindStaticResource finds each converter by key, looking in the page's resources
 * first and then in the application's.
 */
using System.Windows.Input;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MobileAppExercise.Views
{
    public partial class TransactionsPage : Xamarin.Forms.ContentPage
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { HeightRequest = 25 };
                // The same converter feeds two different properties, so for each one it has to
                // return a value that fits: a Color for the background and a Thickness for the
                // padding.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Level", converter: (IValueConverter)FindStaticResource("TemplateConverter")));
                grid.SetBinding(Xamarin.Forms.Layout.PaddingProperty,
                    new Binding("Level", converter: (IValueConverter)FindStaticResource("TemplateConverter")));
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var keyLabel = new Label { TextColor = Color.White };
                keyLabel.SetBinding(Label.TextProperty,
                    new Binding("Key", converter: (IValueConverter)FindStaticResource("transactionGroupingConverter")));
                keyLabel.SetDynamicResource(VisualElement.StyleProperty, "Bold");
                grid.Children.Add(keyLabel);

                var summaryLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    TextColor = Color.White
                };
                summaryLabel.SetBinding(Label.TextProperty,
                    new Binding("Items", converter: (IValueConverter)FindStaticResource("GroupSummary")));
                summaryLabel.SetDynamicResource(VisualElement.StyleProperty, "Bold");
                Grid.SetColumn(summaryLabel, 1);
                grid.Children.Add(summaryLabel);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Page resources take priority over application resources with the same key. When neither
        /// has the key it returns null, the IValueConverter cast then gives null, and the binding
        /// runs without a converter.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;
            return null;
        }
    }
}
