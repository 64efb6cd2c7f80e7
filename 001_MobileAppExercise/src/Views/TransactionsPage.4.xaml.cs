using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;

namespace MobileAppExercise.Views
{
    public partial class TransactionsPage : ContentPage
    {
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "GroupSummary", new Summary() },
                { "transactionGroupingConverter", new TransactionGroupingConverter() },
                { "transactionStatusConverter", new TransactionStatusConverter() },
                { "transactionStatusColorConverter", new TransactionStatusColorConverter() },
                { "currencyColorConverter", new CurrencyColorConverter() },
                { "completeConverter", new TextToColorConverter() },
                { "prtFlagToImageConverter", new PrtFlagToImageConverter() },
                { "prtFlagVisibleConverter", new PrtFlagVisibleConverter() },
                { "TemplateConverter", new GroupHeaderConverter() },
                { "frameColorConverter", new FrameColorConverter() },
                { "lockedToImageConverter", new LockedToImageConverter() },
                { "signConverter", new SignConverter() }
            };

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var titleLabel = new Label
            {
                Text = "Transactions",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            titleLabel.SetDynamicResource(VisualElement.StyleProperty, "TitleStyle");
            titleView.Children.Add(titleLabel);

            var filterButton = new Button
            {
                Text = "\uF0B0",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = 16,
                FontFamily = (string)Application.Current.Resources["FontAwesomeSolid"],
                BackgroundColor = Color.FromHex("#623E98"),
                TextColor = Color.White
            };
            filterButton.SetBinding(VisualElement.IsEnabledProperty, "FilterEnabled");
            filterButton.Clicked += Filter_Clicked;
            titleView.Children.Add(filterButton);

            Shell.SetTitleView(this, titleView);

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainLayout.SetBinding(VisualElement.OpacityProperty, "Opacity");
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));

            var generatePdfButton = new Button
            {
                Text = "Generate PDF",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 200,
                IsVisible = false
            };
            generatePdfButton.Clicked += Button_Clicked_1;
            mainLayout.Children.Add(generatePdfButton);

            var editor = new Editor
            {
                IsVisible = false
            };
            editor.Completed += Editor_Completed;
            mainLayout.Children.Add(editor);

            var searchGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            search = new SearchBar
            {
                Placeholder = "Search transactions...",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            search.SetBinding(SearchBar.TextProperty, "SearchText");
            Grid.SetColumn(search, 0);
            var searchBehavior = new SearchBehavior();
            searchBehavior.SetBinding(SearchBehavior.CommandProperty, "SearchingCommand");
            search.Behaviors.Add(searchBehavior);
            searchGrid.Children.Add(search);

            var todayLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(todayLayout, 1);

            lblShowAll = new Label
            {
                Text = "Today",
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            lblShowAll.SetBinding(Label.FontAttributesProperty, "ShowTodayBold");
            todayLayout.Children.Add(lblShowAll);

            var todaySwitch = new Switch
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            todaySwitch.SetBinding(Switch.IsToggledProperty, "Toggled");
            todayLayout.Children.Add(todaySwitch);

            searchGrid.Children.Add(todayLayout);
            mainLayout.Children.Add(searchGrid);

            mainLayout.Children.Add(new Label
            {
                Text = "Pull down to sync transactions",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 12,
                TextColor = Color.Black,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                IsVisible = false
            });

            var listGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(listGrid, new Rectangle(0, 0, 1, 1));
            listGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            listGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            pullToRefresh = new SfPullToRefresh
            {
                TransitionMode = TransitionType.Push,
                RefreshContentHeight = 50,
                ProgressStrokeColor = Color.FromHex("#623E98")
            };
            pullToRefresh.SetBinding(SfPullToRefresh.IsRefreshingProperty, "IsRefreshing");
            pullToRefresh.SetBinding(SfPullToRefresh.RefreshCommandProperty, "RefreshCommand");
            Grid.SetRow(pullToRefresh, 0);
            Grid.SetColumn(pullToRefresh, 0);
            Grid.SetRowSpan(pullToRefresh, 2);
            Grid.SetColumnSpan(pullToRefresh, 3);

            transactionsListView = new SfListView
            {
                SelectionBackgroundColor = Color.FromHex("#DDDDDD"),
                ItemSize = 55,
                AllowGroupExpandCollapse = true,
                AllowSwiping = true,
                GroupHeaderSize = 25,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsScrollingEnabled = true,
                AutoFitMode = AutoFitMode.Height
            };
            transactionsListView.SetBinding(SfListView.ItemsSourceProperty, "Transaction");
            transactionsListView.SelectionChanged += transactionsListView_SelectionChanged;
            transactionsListView.SwipeEnded += transactionsListView_SwipeEnded;

            var dataSource = new Syncfusion.DataSource.DataSource();
            dataSource.GroupDescriptors.Add(new GroupDescriptor { PropertyName = "Type" });
            transactionsListView.DataSource = dataSource;

            transactionsListView.GroupHeaderTemplate = new DataTemplate(new GroupHeaderTemplateLoader { root = this }.LoadDataTemplate);
            transactionsListView.RightSwipeTemplate = new DataTemplate(new RightSwipeTemplateLoader { root = this }.LoadDataTemplate);
            transactionsListView.ItemTemplate = new DataTemplate(new ItemTemplateLoader { root = this }.LoadDataTemplate);

            pullToRefresh.PullableContent = transactionsListView;
            listGrid.Children.Add(pullToRefresh);

            var addButton = new Button
            {
                Text = "\uF067",
                FontFamily = (string)Application.Current.Resources["FontAwesomeSolid"],
                FontSize = 24,
                BackgroundColor = Color.FromHex("#793E98"),
                Opacity = 0.6,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 15),
                WidthRequest = 60,
                HeightRequest = 60,
                CornerRadius = 30
            };
            Grid.SetColumnSpan(addButton, 3);
            Grid.SetRowSpan(addButton, 2);
            addButton.Clicked += Button_Clicked;
            listGrid.Children.Add(addButton);

            mainLayout.Children.Add(listGrid);

            var printingLayout = new StackLayout
            {
                Padding = new Thickness(12)
            };
            printingLayout.SetBinding(VisualElement.IsVisibleProperty, "Printing");
            AbsoluteLayout.SetLayoutFlags(printingLayout, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(printingLayout, new Rectangle(0.5, 0.5, -1, -1));

            var printingIndicator = new ActivityIndicator();
            printingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Printing");
            printingLayout.Children.Add(printingIndicator);

            printingLayout.Children.Add(new Label
            {
                Text = "Printing...",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            });

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainLayout);
            rootLayout.Children.Add(printingLayout);

            Content = rootLayout;
        }
    }
}
