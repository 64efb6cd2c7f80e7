/*
 * Builds the rows of lvItems in code. Each cell shows the item's description at the left and its
 * formatted item code pushed to the right edge.
 */
using MobileAppExercise.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
	public partial class LineItemView : ContentPage
	{
        public LineItemView ()
		{
			InitializeComponent ();
			// Passing the factory makes the list create a fresh cell and labels for every row.
			lvItems.ItemTemplate = new DataTemplate(CreateItemCell);
		}

        private static ViewCell CreateItemCell()
        {
            var descriptionLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");

            var itemCodeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = 14
            };
            // The format wraps the bound value, so an ItemCode of "A1" shows as "Item Code: A1".
            itemCodeLabel.SetBinding(Label.TextProperty, "ItemCode", stringFormat: "Item Code: {0}");
            itemCodeLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");

            var layout = new StackLayout
            {
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal
            };
            layout.Children.Add(descriptionLabel);
            layout.Children.Add(itemCodeLabel);

            return new ViewCell { View = layout };
        }
    }
}
