// Stand-in for Android.Net.Uri (Mono.Android).
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// Throws on a relative string, where Android gives null.
        /// </summary>
        public string Scheme => new System.Uri(text).Scheme;

        public override string ToString() => text;
    }
}
