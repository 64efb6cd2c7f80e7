// Stand-in for two namespaces the app imports from Syncfusion.SfListView.XForms without using a type
// from them (Syncfusion.SfListView.XForms, Syncfusion.XForms.ListView); a namespace needs one public
// type for the using to resolve.
namespace Syncfusion.SfListView.XForms
{
    public static class NamespacePlaceholder
    {
    }
}

namespace Syncfusion.XForms.ListView
{
    public static class NamespacePlaceholder
    {
    }
}
