using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using MobileAppExercise.PopupViews;
using MobileAppExercise.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>
    /// A test that needs the SFTP server .ci/run starts (Debian's sshd on 127.0.0.1:SFTP_PORT, 2222
    /// by default, with /downloads for the delivery files); skipped when it cannot be reached.
    /// </summary>
    class SftpFactAttribute : FactAttribute
    {
        public static int Port => int.TryParse(Environment.GetEnvironmentVariable("SFTP_PORT"), out var port) ? port : 2222;

        public SftpFactAttribute()
        {
            try
            {
                using (var client = new TcpClient())
                    client.Connect("127.0.0.1", Port);
                if (!Directory.Exists("/downloads"))
                    Skip = "No /downloads folder for the delivery files: run .ci/run (as root) to make it.";
            }
            catch (SocketException)
            {
                Skip = $"No SFTP server on 127.0.0.1:{Port}: .ci/run starts Debian's sshd there (it needs root).";
            }
        }
    }

    public class DockInterfaceTests
    {
        [SftpFact]
        public void The_dock_interface_imports_the_delivery_file_as_receive_lines()
        {
            var deliveryNumber = new Random().Next(100000, 999999).ToString();
            // The file is named after the customer code (DEMO) padded with x to six characters.
            var file = "/downloads/DEMOxx" + deliveryNumber;
            File.WriteAllText(file,
                "Delivery " + deliveryNumber + "\n" +
                "ITEM,QTY,UM,CW,NW,WD,BW,PRICE,PUM,PACK\n" +
                "100001,2,CS,Y,20,0,21.5,3.00,LB,1\n" +
                "200001,6,EA,N,0,0,0,1.75,EA,12\n" +
                "999999,1,EA,N,0,0,0,1.00,EA,1\n");
            TestDevice.StartOfDay();
            DeviceScreen.Run(() =>
            {
                Application.Current.Properties["sftpHost"] = "127.0.0.1";
                Application.Current.Properties["sftpPort"] = SftpFactAttribute.Port.ToString();
            });
            Finger.Navigate("//InventoryLandingPage");
            Finger.SfClick(TestDevice.Top, "Dock Interface");
            var popup = Assert.IsType<DeliveryNumberPopup>(TestDevice.Top);
            Finger.Type(DeviceScreen.Run(() => popup.FindByName<Entry>("entryDeliveryNum")), deliveryNumber);
            Finger.Click(popup, "OK");
            File.Delete(file);

            Assert.IsType<InventoryPage>(TestDevice.Top);
            var lines = TestDevice.Query(repo => repo.GetAllInventoryDisplay()).OrderBy(l => l.ItemId).ToArray();
            Assert.Equal(new[] { "R 1 4 21.5 3", "R 3 6 0 1.75" }, lines.Select(l => $"{l.Type} {l.ItemId} {l.Qty} {l.Weight} {l.Cost}"));
            Assert.All(lines, l => Assert.Equal(int.Parse(deliveryNumber), l.InvoiceRef));
            Assert.Equal(3, TestDevice.Query(repo => repo.GetItemByItemIdAsync(1))[0].LastCost);   // a weighed item keeps the price per pound
        }
    }
}
