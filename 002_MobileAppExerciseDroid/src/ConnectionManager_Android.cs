/*
 * Registered for DependencyService; gives shared code a Zebra SDK Bluetooth connection for a MAC
 * address, which is not opened here.
 */
using MobileAppExercise.Droid;
using Xamarin.Forms;
using Zebra.Sdk.Comm;

[assembly: Dependency(typeof(ConnectionManager_Android))]
namespace MobileAppExercise.Droid
{
    public class ConnectionManager_Android : IConnectionManager
    {
        public Connection GetBluetoothConnection(string mac)
        {
            return new BluetoothConnection(mac);
        }
    }
}
