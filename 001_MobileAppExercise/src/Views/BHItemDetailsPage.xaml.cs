/*
 * Shows one item bound to the given view model, and lets a single button switch entryItemCode and
 * entryStdWgt between read-only and editable.
 */
using MobileAppExercise.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppExercise.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BHItemDetailsPage : ContentPage
    {

        BHItemsViewModel viewModel;
        public BHItemDetailsPage(BHItemsViewModel viewModel)
        {
            InitializeComponent();
            // The view model is kept in the field and set as BindingContext, so the XAML bindings
            // resolve against it.
            BindingContext = this.viewModel = viewModel;
        }

        public BHItemDetailsPage()
        {
            
        }

     
        async void Button_Clicked(object sender, EventArgs e)
        {
            // The button's own text is the mode flag: "EDIT" unlocks the entries and relabels the
            // button "SAVE", and any other text locks them again.
            if(btnEdit.Text == "EDIT")
            {
                entryItemCode.IsReadOnly = false;
                entryStdWgt.IsReadOnly = false;
     
                entryItemCode.Focus();
                btnEdit.Text = "SAVE";
                btnEdit.BackgroundColor = Color.FromHex("#6ee96e");
            }
            else
            {
                btnEdit.Text = "EDIT";
                btnEdit.BackgroundColor = Color.DarkGray;
                entryItemCode.IsReadOnly = true;
                entryStdWgt.IsReadOnly = true;
            }
        }
        async void Delete_Clicked(object sender, EventArgs e)
        {
        }
    }
}
