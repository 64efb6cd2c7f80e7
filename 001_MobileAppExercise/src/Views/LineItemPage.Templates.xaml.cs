/*
 * Builds in code the cell templates for this page. One template gives a horizontal row with a
 * bound description and a formatted item code. The other gives an editable numeric entry bound to
 * the order quantity. Each template's factory runs once per cell it creates, so every cell gets
 * its own controls, bindings and event subscriptions.
 */
using MobileAppExercise.Models;
using MobileAppExercise.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    public partial class LineItemPage : ContentPage
    {
        public LineItemPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                descriptionLabel.FontSize = 14;
                descriptionLabel.TextColor = Color.Black;

                var itemCodeLabel = new Label();
                // The format wraps the bound value, so an ItemCode of 42 shows as "Item Code: 42".
                itemCodeLabel.SetBinding(Label.TextProperty, "ItemCode", stringFormat: "Item Code: {0}");
                // EndAndExpand takes the spare width of the horizontal row, pushing this label to
                // the right after the description.
                itemCodeLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                itemCodeLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                itemCodeLabel.FontSize = 14;

                var layout = new StackLayout
                {
                    Padding = new Thickness(0, 10, 0, 10),
                    Orientation = StackOrientation.Horizontal
                };
                layout.Children.Add(descriptionLabel);
                layout.Children.Add(itemCodeLabel);

                return new ViewCell { View = layout };
            });
        }

        private DataTemplate CreateOrderQuantityTemplate()
        {
            return new DataTemplate(() =>
            {
                var gridEntry = new CustomEntry();
                var cell = new ViewCell();

                // A fresh name scope per cell lets every cell register the same name "gridEntry"
                // without clashing, and a lookup by that name from a cell resolves to that cell's
                // own entry.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("gridEntry", gridEntry);
                // Any StyleId already on the entry is kept; otherwise it gets the same name used
                // in the scope.
                if (gridEntry.StyleId == null)
                {
                    gridEntry.StyleId = "gridEntry";
                }

                gridEntry.SetBinding(Entry.TextProperty, "OrdQty");
                gridEntry.FontSize = 14;
                gridEntry.Keyboard = Keyboard.Numeric;
                gridEntry.WidthRequest = 30;
                gridEntry.Margin = new Thickness(0);
                gridEntry.IsTabStop = true;
                // Both handlers are attached to every entry the factory creates.
                gridEntry.Focused += gridOrdEntry_Focused;
                gridEntry.Completed += GridEntry_Completed;

                cell.View = gridEntry;
                return cell;
            });
        }
    }
}
