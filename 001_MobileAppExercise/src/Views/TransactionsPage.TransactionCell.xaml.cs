/*
 * Builds in code the ViewCell that shows one transaction row of TransactionsPage: a frame around a
 * grid with a fixed 15-unit icon column and three equal star columns over two rows, with labels
 * bound to the row item's properties. Fonts and converters are fetched by key through GetResource,
 * which searches the owning page's resources (root) and then the application's. Set root before
 * LoadDataTemplate runs; otherwise only application resources are found.
 */
namespace MobileAppExercise.Views
{
    using Xamarin.Forms;

    public partial class TransactionsPage : ContentPage
    {
        private sealed partial class TransactionCellTemplate
        {
            /// <summary>
            /// The page whose Resources GetResource searches first; when it is null, only
            /// Application.Current's resources are searched.
            /// </summary>
            internal TransactionsPage root;

            /// <summary>
            /// Builds the cell that shows one transaction in the list.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid { RowSpacing = 0d };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Column 0 holds only the icon glyphs; columns 1 to 3 are all 2*, so each takes an
                // equal third of the width left after this column and the spacing.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });

                // The print-flag glyph and lockedLabel share column 0 across both rows;
                // lockedLabel is added later, so it is drawn over this one where both show.
                var printFlagLabel = new Label
                {
                    FontSize = 10d,
                    FontFamily = GetResource<string>("FontAwesomeSolid"),
                    TextColor = Color.Green,
                    Padding = new Thickness(5d, 0d, 0d, 0d),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Its text comes from PrtFlag through a converter into a FontAwesomeSolid glyph,
                // but its visibility depends on Locked, not on PrtFlag.
                printFlagLabel.SetBinding(Label.TextProperty, new Binding("PrtFlag", converter: GetResource<IValueConverter>("prtFlagToImageConverter")));
                printFlagLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Locked", converter: GetResource<IValueConverter>("prtFlagVisibleConverter")));
                Grid.SetColumn(printFlagLabel, 0);
                Grid.SetRow(printFlagLabel, 0);
                Grid.SetRowSpan(printFlagLabel, 2);
                grid.Children.Add(printFlagLabel);

                // No TextColor is set here, so the locked glyph keeps the label's default or
                // styled colour.
                var lockedLabel = new Label
                {
                    FontSize = 10d,
                    FontFamily = GetResource<string>("FontAwesomeSolid"),
                    Padding = new Thickness(5d, 0d, 0d, 0d),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                lockedLabel.SetBinding(Label.TextProperty, new Binding("Locked", converter: GetResource<IValueConverter>("lockedToImageConverter")));
                Grid.SetColumn(lockedLabel, 0);
                Grid.SetRow(lockedLabel, 0);
                Grid.SetRowSpan(lockedLabel, 2);
                grid.Children.Add(lockedLabel);

                // The name spans columns 1 and 2 of the top row; TailTruncation cuts a long name
                // at the end with an ellipsis, not over several lines.
                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Padding = new Thickness(5d, 0d, 0d, 0d),
                    FontSize = 14d,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                // The "Bold" style is resolved by key when the label is in the tree; the
                // properties set locally above still win over that style's setters.
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "Bold");
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 2);
                grid.Children.Add(nameLabel);

                var refLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Padding = new Thickness(5d, 0d, 0d, 0d),
                    FontSize = 12d
                };
                // StringFormat wraps the bound value, so a RefNo of 1234 shows as "Ref: 1234".
                refLabel.SetBinding(Label.TextProperty, new Binding("RefNo", stringFormat: "Ref: {0}"));
                refLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                Grid.SetColumn(refLabel, 1);
                Grid.SetRow(refLabel, 1);
                Grid.SetColumnSpan(refLabel, 1);
                grid.Children.Add(refLabel);

                var shipDateLabel = new Label
                {
                    Padding = new Thickness(10d, 0d, 0d, 0d),
                    FontSize = 12d
                };
                // Month and day are written with two digits each and the year with four, so month
                // 3, day 5 shows as "03/05/" followed by the year.
                shipDateLabel.SetBinding(Label.TextProperty, new Binding("ShipDate", stringFormat: "{0:MM/dd/yyyy}"));
                shipDateLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                Grid.SetColumn(shipDateLabel, 2);
                Grid.SetRow(shipDateLabel, 1);
                // Starting at column 2 with span 2, the date covers columns 2 and 3 of the bottom
                // row, which overlaps the balance label's area in column 3.
                Grid.SetColumnSpan(shipDateLabel, 2);
                grid.Children.Add(shipDateLabel);

                var balanceLabel = new Label
                {
                    Padding = new Thickness(0d, 0d, 10d, 0d),
                    FontSize = 16d,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                balanceLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                // The balance's colour is picked from TrxBalance alone by currencyColorConverter,
                // while its text is built by the MultiBinding below.
                balanceLabel.SetBinding(Label.TextColorProperty, new Binding("TrxBalance", converter: GetResource<IValueConverter>("currencyColorConverter")));
                // signConverter receives the values in the order the bindings are added:
                // TrxBalance first, then Type.
                var balanceBinding = new MultiBinding
                {
                    Converter = GetResource<IMultiValueConverter>("signConverter")
                };
                balanceBinding.Bindings.Add(new Binding("TrxBalance"));
                balanceBinding.Bindings.Add(new Binding("Type"));
                balanceLabel.SetBinding(Label.TextProperty, balanceBinding);
                Grid.SetColumn(balanceLabel, 3);
                Grid.SetRow(balanceLabel, 0);
                Grid.SetRowSpan(balanceLabel, 2);
                grid.Children.Add(balanceLabel);

                // The frame's corner radius is 0, giving square corners; its 5-unit top and bottom
                // padding and 1-unit margin space the cells apart.
                var frame = new Frame
                {
                    CornerRadius = 0f,
                    Padding = new Thickness(0d, 5d, 0d, 5d),
                    Margin = new Thickness(1d),
                    Content = grid
                };

                var cell = new ViewCell { View = frame };
                return cell;
            }

            /// <summary>
            /// Returns the page's value when root has the key, else the application's, else null. A
            /// page value of the wrong type gives null without falling back to the application. A
            /// null converter leaves a binding unconverted, and a null FontFamily gives the default
            /// font.
            /// </summary>
            private T GetResource<T>(string key) where T : class
            {
                if (root != null && root.Resources.TryGetValue(key, out object pageValue))
                {
                    return pageValue as T;
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object value))
                {
                    return value as T;
                }

                return null;
            }
        }
    }
}
