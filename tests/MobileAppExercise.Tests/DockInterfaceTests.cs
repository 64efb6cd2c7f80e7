/*
 * Tests the landing page's Dock Interface, which fetches a delivery file from an SFTP server and
 * books its lines as receive inventory lines. SftpFactAttribute skips these tests when no server
 * answers on localhost or when /downloads is missing. Dock writes the file, points the app's SFTP
 * settings at the local server, enters the delivery number in the popup and deletes the file
 * afterward. Each test uses a fresh random delivery number and checks the booked lines, or the
 * error alert and an empty inventory.
 */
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
        /// <summary>
        /// Falls back to 2222 when SFTP_PORT is unset or is not an integer.
        /// </summary>
        public static int Port => int.TryParse(Environment.GetEnvironmentVariable("SFTP_PORT"), out var port) ? port : 2222;

        /// <summary>
        /// The check runs while the test is discovered, so an unreachable server turns each test
        /// into a skip rather than a failure.
        /// </summary>
        public SftpFactAttribute()
        {
            try
            {
                // Only a TCP connection is tried; no SFTP login takes place here.
                using (var client = new TcpClient())
                    client.Connect("127.0.0.1", Port);
                if (!Directory.Exists("/downloads"))
                    Skip = "No /downloads folder for the delivery files: run .ci/run (as root) to make it.";
            }
            catch (SocketException)
            {
                // Only a SocketException leads to a skip; any other error escapes the attribute.
                Skip = $"No SFTP server on 127.0.0.1:{Port}: .ci/run starts Debian's sshd there (it needs root).";
            }
        }
    }

    public class DockInterfaceTests
    {
        /// <summary>
        /// The CSV body of a delivery: 100001 is weighed (CW Y) with a price per pound, 200001 is
        /// sold by the each, and 999999 has no match among the items, so it is not booked.
        /// </summary>
        const string Lines =
            "ITEM,QTY,UM,CW,NW,WD,BW,PRICE,PUM,PACK\n" +
            "100001,2,CS,Y,20,0,21.5,3.00,LB,1\n" +
            "200001,6,EA,N,0,0,0,1.75,EA,12\n" +
            "999999,1,EA,N,0,0,0,1.00,EA,1\n";

        /// <summary>
        /// Random.Next excludes its upper bound, so the number has six digits from 100000 to 999998
        /// and parses as an int.
        /// </summary>
        static string NewDeliveryNumber() => new Random().Next(100000, 999999).ToString();

        /// <summary>Puts the delivery file on the SFTP server and books it with the landing page's Dock Interface.</summary>
        static void Dock(string deliveryNumber, string content)
        {
            // The file is named after the customer code (DEMO) padded with x to six characters.
            var file = "/downloads/DEMOxx" + deliveryNumber;
            File.WriteAllText(file, content);
            DeviceScreen.Run(() =>
            {
                // Host and port are application properties the app reads for the SFTP connection,
                // and they are set on the UI thread.
                Application.Current.Properties["sftpHost"] = "127.0.0.1";
                Application.Current.Properties["sftpPort"] = SftpFactAttribute.Port.ToString();
            });
            Finger.Navigate("//InventoryLandingPage");
            Finger.SfClick(TestDevice.Top, "Dock Interface");
            var popup = Assert.IsType<DeliveryNumberPopup>(TestDevice.Top);
            Finger.Type(DeviceScreen.Run(() => popup.FindByName<Entry>("entryDeliveryNum")), deliveryNumber);
            Finger.Click(popup, "OK");
            // The file is removed only after OK has been handled, so the app has read it by then.
            File.Delete(file);
        }

        [SftpFact]
        public void The_dock_interface_imports_the_delivery_file_as_receive_lines()
        {
            var deliveryNumber = NewDeliveryNumber();
            TestDevice.StartOfDay();
            Dock(deliveryNumber, "Delivery " + deliveryNumber + "\n" + Lines);

            Assert.IsType<InventoryPage>(TestDevice.Top);
            var lines = TestDevice.Query(repo => repo.GetAllInventoryDisplay()).OrderBy(l => l.ItemId).ToArray();
            // "R 1 4 21.5 3": 2 cases of 100001 are booked as 4 pieces with their 21.5 weight; "R
            // 3 6 0 1.75" is 6 each of 200001. No line for 999999.
            Assert.Equal(new[] { "R 1 4 21.5 3", "R 3 6 0 1.75" }, lines.Select(l => $"{l.Type} {l.ItemId} {l.Qty} {l.Weight} {l.Cost}"));
            // Every booked line carries the delivery number as its invoice reference.
            Assert.All(lines, l => Assert.Equal(int.Parse(deliveryNumber), l.InvoiceRef));
            Assert.Equal(3, TestDevice.Query(repo => repo.GetItemByItemIdAsync(1))[0].LastCost);   // a weighed item keeps the price per pound
        }
        [SftpFact]
        public void A_delivery_reads_its_weights_with_a_decimal_point_on_a_device_that_writes_a_comma()
        {
            TestDevice.StartOfDay();
            // de-DE writes decimals with a comma, so "21.5" in the file would be misread if the
            // culture were used to parse it.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
            try
            {
                Dock(NewDeliveryNumber(), Lines);
            }
            finally
            {
                // The finally resets en-US, so a failing Dock cannot leave the comma culture for
                // later tests.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            }

            Assert.Equal(21.5, TestDevice.Query(repo => repo.GetAllInventoryDisplay()).Single(l => l.ItemId == 1).Weight);
        }

        [SftpFact]
        public void A_delivery_that_cannot_be_booked_says_so_and_books_nothing()
        {
            TestDevice.StartOfDay();

            // A delivery number that is not a number, a file without its header row, and a server
            // that shows another host key than at the first connection.
            var notANumber = "A" + NewDeliveryNumber();
            Dock(notANumber, Lines);
            // Each failure raises the same alert naming its delivery number, and it has to be
            // answered before the next Dock.
            Finger.Answer($"There was an error processing Delivery Number {notANumber}.", "OK");
            var noHeader = NewDeliveryNumber();
            Dock(noHeader, "Delivery " + noHeader + "\n");
            Finger.Answer($"There was an error processing Delivery Number {noHeader}.", "OK");
            DeviceScreen.Run(() => Application.Current.Properties["sftpHostKey"] = "another server's key");
            var otherServer = NewDeliveryNumber();
            Dock(otherServer, Lines);
            Finger.Answer($"There was an error processing Delivery Number {otherServer}.", "OK");

            Assert.IsType<InventoryLandingPage>(TestDevice.Top);
            // The landing page's status stays empty after the failures.
            Assert.Equal("", DeviceScreen.Run(() => ((ViewModels.InventoryLandingPageViewModel)TestDevice.Top.BindingContext).Status));
            Assert.Empty(TestDevice.Query(repo => repo.GetAllInventoryDisplay()));
        }
    }
}
