// Stand-in for Android.Content.Res.Resources and Configuration (Mono.Android).
using Android.Util;

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public void SetToDefaults()
        {
        }
    }

    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; private set; } = new Configuration();

        /// <summary>
        /// The metrics argument is ignored here; Android applies it.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            Configuration = config;
        }
    }
}
