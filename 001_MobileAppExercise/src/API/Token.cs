/*
 * Json.NET target for a token reply. Every field, including the expiry values, is a string that
 * callers must parse before doing arithmetic.
 */
using Newtonsoft.Json;

namespace MobileAppExercise.API
{
    public class Token
    {
        public string token_type { get; set; }
        public string expires_in { get; set; }
        public string ext_expires_in { get; set; }
        public string expires_on { get; set; }
        public string not_before { get; set; }
        public string resource { get; set; }
        public string access_token { get; set; }
    }
}
