// Stand-in for the Syncfusion.Data types the app names (in the library they come with
// Syncfusion.SfDataGrid.XForms through Syncfusion.Data.Portable): RecordEntry and the grid's View,
// which holds one RecordEntry per item of the grid's ItemsSource, in source order.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Syncfusion.Data
{
    public class RecordEntry
    {
        public RecordEntry(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }

    public class CollectionViewAdv
    {
        internal CollectionViewAdv(IEnumerable source)
        {
            var records = source == null
                ? new List<RecordEntry>()
                : source.Cast<object>().Select(item => new RecordEntry(item)).ToList();
            Records = new ReadOnlyCollection<RecordEntry>(records);
        }

        public ReadOnlyCollection<RecordEntry> Records { get; }

        public RecordEntry GetRecordAt(int recordIndex)
        {
            return Records[recordIndex];
        }
    }
}

// Stand-in for the namespace Syncfusion.Data.Extensions, imported by the app without a type used
// from it; a namespace needs one public type for the using to resolve.
namespace Syncfusion.Data.Extensions
{
    public static class NamespacePlaceholder
    {
    }
}

// Stand-in for the namespace Syncfusion.SfDataGrid, imported by the app without a type used from it.
namespace Syncfusion.SfDataGrid
{
    public static class NamespacePlaceholder
    {
    }
}
