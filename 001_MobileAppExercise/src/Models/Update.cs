/*
 * Json.NET target for an update check. Root carries the latest version string and URL, plus lists
 * of fixes and features where each entry is a string-to-string dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileAppExercise.Models
{
    public class Update
    {
        public Update()
        {
        }

        public class Root
        {
            public string latestBHAppVersion { get; set; }
            public string latestBHAppURL { get; set; }
            public List<Dictionary<string, string>> latestBHAppFixes { get; set; }
            public List<Dictionary<string, string>> latestBHAppFeatures { get; set; }
        }
    }
}
