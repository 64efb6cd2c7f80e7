// Stand-in for the namespace Syncfusion.DataSource.Extensions of Syncfusion.DataSource.Portable. The
// app imports it but calls nothing from it; a namespace needs one public type for the using to resolve.
namespace Syncfusion.DataSource.Extensions
{
    public static class NamespacePlaceholder
    {
    }
}
