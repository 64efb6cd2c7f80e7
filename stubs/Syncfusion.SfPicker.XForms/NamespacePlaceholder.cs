// Stand-in for the Syncfusion.XForms.Picker namespace of Syncfusion.SfPicker.XForms (SfDatePicker,
// SfTimePicker): the app imports it and uses no type from it, so it holds only a placeholder that
// lets the using directive resolve.
namespace Syncfusion.XForms.Picker
{
    public static class NamespacePlaceholder
    {
    }
}
