using Zebra.Sdk.Comm;

namespace MobileAppExercise
{
    /// <summary>
    /// The printer connection, given by the platform head through DependencyService.
    /// </summary>
    public interface IConnectionManager
    {
        Connection GetBluetoothConnection(string mac);
    }
}
