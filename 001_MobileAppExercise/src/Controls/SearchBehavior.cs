/*
 * Forwards every text change of a SearchBar to a bindable command, passing the new text. It
 * follows the same attach, context-copy and detach pattern as the line-item behaviour, so Command
 * binds against the search bar's view model.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise
{
    // Runs Command each time the search bar's text changes.
    public class SearchBehavior : Behavior<SearchBar>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(SearchBehavior), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        SearchBar bar;

        protected override void OnAttachedTo(SearchBar bindable)
        {
            base.OnAttachedTo(bindable);
            bar = bindable;
            bindable.BindingContextChanged += OnBindingContextChanged;
            bindable.TextChanged += OnTextChanged;
            // Copied because a Behavior does not inherit the bar's BindingContext;
            // OnBindingContextChanged keeps it in step afterwards.
            BindingContext = bindable.BindingContext;
        }

        protected override void OnDetachingFrom(SearchBar bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.TextChanged -= OnTextChanged;
            bar = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = bar.BindingContext;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The new text is both the CanExecute test and the Execute parameter, so the command
            // receives each intermediate value as it is typed or cleared.
            if (Command != null && Command.CanExecute(e.NewTextValue))
                Command.Execute(e.NewTextValue);
        }
    }
}
