using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MobileAppExercise.Tests
{
    /// <summary>
    /// Finding views on a page the way a finger does, and reading what the server stand-in kept.
    /// </summary>
    static class Screen
    {
        public static IEnumerable<Element> All(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                foreach (var element in All(child))
                {
                    yield return element;
                }
            }
        }

        public static T Find<T>(Element root) where T : Element => DeviceScreen.Run(() => All(root).OfType<T>().First());

        public static Button Button(Element root, string text) => DeviceScreen.Run(() => All(root).OfType<Button>().First(b => b.Text == text));

        public static void Tap(Button button)
        {
            DeviceScreen.Run(() => ((IButtonController)button).SendClicked());
            TestDevice.Idle();
        }

        public static void Navigate(string route)
        {
            DeviceScreen.Run(() => Shell.Current.GoToAsync(route));
            TestDevice.Idle();
        }

        /// <summary>The bodies the server stand-in received at this endpoint, oldest first.</summary>
        public static List<string> Uploads(string name)
        {
            using (var client = new HttpClient())
            {
                var json = client.GetStringAsync(StandInServer.Url + "/uploads/" + name).Result;
                return JsonNode.Parse(json).AsArray().Select(n => n.GetValue<string>()).ToList();
            }
        }
    }
}
