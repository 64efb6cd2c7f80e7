// Stand-in for Syncfusion.SfPullToRefresh.XForms (Syncfusion.Xamarin.SfPullToRefresh), namespace
// Syncfusion.SfPullToRefresh.XForms: SfPullToRefresh and TransitionType. The pullable content is shown
// as this view's content; a pull sets IsRefreshing (two-way) and executes RefreshCommand, and the
// refresh lasts until the app sets IsRefreshing back to false.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType
    {
        SlideOnTop,
        Push
    }

    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(
            nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(
            nameof(RefreshCommand), typeof(ICommand), typeof(SfPullToRefresh), null);

        public static readonly BindableProperty PullableContentProperty = BindableProperty.Create(
            nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null,
            propertyChanged: (b, o, n) => ((SfPullToRefresh)b).Content = (View)n);

        public static readonly BindableProperty TransitionModeProperty = BindableProperty.Create(
            nameof(TransitionMode), typeof(TransitionType), typeof(SfPullToRefresh), TransitionType.SlideOnTop);

        public static readonly BindableProperty RefreshContentHeightProperty = BindableProperty.Create(
            nameof(RefreshContentHeight), typeof(double), typeof(SfPullToRefresh), 48d);

        public static readonly BindableProperty ProgressStrokeColorProperty = BindableProperty.Create(
            nameof(ProgressStrokeColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        public View PullableContent
        {
            get { return (View)GetValue(PullableContentProperty); }
            set { SetValue(PullableContentProperty, value); }
        }

        public TransitionType TransitionMode
        {
            get { return (TransitionType)GetValue(TransitionModeProperty); }
            set { SetValue(TransitionModeProperty, value); }
        }

        public double RefreshContentHeight
        {
            get { return (double)GetValue(RefreshContentHeightProperty); }
            set { SetValue(RefreshContentHeightProperty, value); }
        }

        public Color ProgressStrokeColor
        {
            get { return (Color)GetValue(ProgressStrokeColorProperty); }
            set { SetValue(ProgressStrokeColorProperty, value); }
        }

        // For the device host: what pulling the content down past the refresh height does. A pull
        // while a refresh is still running does nothing.
        public void Pull()
        {
            if (IsRefreshing)
                return;
            IsRefreshing = true;
            if (RefreshCommand != null && RefreshCommand.CanExecute(null))
                RefreshCommand.Execute(null);
        }
    }
}
