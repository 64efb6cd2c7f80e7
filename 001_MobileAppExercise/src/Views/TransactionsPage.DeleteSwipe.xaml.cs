/*
 * Builds the view shown for a delete swipe: a red grid that fills the swipe area, holding a
 * centred inner grid that stacks a delete icon above a bold white "Delete" label. The factory
 * lambda runs each time the template is instantiated, so each row gets its own controls rather
 * than sharing one set.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileAppExercise.Models;
using Syncfusion.XForms.EffectsView;
using System.Linq.Expressions;
using Syncfusion.XForms.SignaturePad;
using Syncfusion.ListView.XForms;

namespace MobileAppExercise.Views
{
	public partial class TransactionsPage : ContentPage
	{
		private DataTemplate CreateDeleteSwipeTemplate()
		{
			return new DataTemplate(() =>
			{
				var swipeGrid = new Grid
				{
					BackgroundColor = Color.FromRgb(207, 54, 66),
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				var contentGrid = new Grid
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					RowSpacing = 0
				};

				var deleteImage = new Image
				{
					BackgroundColor = Color.FromRgb(207, 54, 66),
					HeightRequest = 35,
					WidthRequest = 35,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 10, 0, 0),
					Source = ImageSource.FromFile("delete_icon.png")
				};
				// Putting the icon in row 0 and the label in row 1 stacks them vertically; the
				// grid adds these rows on its own when children are assigned to them.
				Grid.SetRow(deleteImage, 0);
				contentGrid.Children.Add(deleteImage);

				var deleteLabel = new Label
				{
					Text = "Delete",
					TextColor = Color.White,
					VerticalOptions = LayoutOptions.Center
				};
				deleteLabel.SetDynamicResource(VisualElement.StyleProperty, "Bold");
				Grid.SetRow(deleteLabel, 1);
				contentGrid.Children.Add(deleteLabel);

				swipeGrid.Children.Add(contentGrid);
				return swipeGrid;
			});
		}
	}
}
