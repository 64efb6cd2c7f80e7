/*
 * Bridges an Entry's Completed event to a bindable command. Attaching subscribes to the entry's
 * events and copies its binding context, so a Command bound in markup resolves against the same
 * view model; detaching undoes both and drops the entry reference.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileAppExercise
{
    // Runs Command when the entry is completed (the Enter key), to add the line being entered.
    public class AddLineItemBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(AddLineItemBehavior), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        Entry entry;

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            entry = bindable;
            bindable.BindingContextChanged += OnBindingContextChanged;
            bindable.Completed += OnCompleted;
            // A Behavior does not inherit its element's BindingContext, so it is copied here and
            // again on every change, which lets the Command binding resolve.
            BindingContext = bindable.BindingContext;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.Completed -= OnCompleted;
            entry = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = entry.BindingContext;
        }

        void OnCompleted(object sender, System.EventArgs e)
        {
            // Nothing runs when the command is unbound or CanExecute returns false; no parameter
            // is passed either way.
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }
}
