using SQLite;

namespace XamarinPrintStation
{
    /// <summary>
    /// The print station's own SQLite file, kept apart from manchego.db3 (App.Database).
    /// </summary>
    public class PrintStationDatabase
    {
        readonly SQLiteConnection database;

        public PrintStationDatabase(string dbPath)
        {
            database = new SQLiteConnection(dbPath);
        }
    }
}
